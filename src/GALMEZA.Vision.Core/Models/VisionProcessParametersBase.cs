using System.Reflection;
using GALMEZA.Extensions;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.DB;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// Parameters that load each settable property from the step's process parameter value of the same name,
    /// else from the catalog default of the step's process type; a property with neither keeps its value.
    /// </summary>
    public abstract class VisionProcessParametersBase : IVisionProcessParameters
    {
        private static readonly MethodInfo ParseMethod = typeof(ParsingExtensions).GetMethod(nameof(ParsingExtensions.Parse));

        public virtual void LoadFromModel(IProcessModel processModel) => Load(this, processModel);

        /// <summary>Loads the settable properties of <paramref name="target"/> as the step's parameters.</summary>
        public static void Load(object target, IProcessModel processModel)
        {
            foreach (var property in target.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var value = processModel.VstepReference.ProcessParamValues.FirstOrDefault(v => v.ProcessParameter?.Name == property.Name)?.Value
                            ?? ProcessVisionDbCatalog.GetDefaultValue(processModel.ProcessType, property.Name);
                if (value != null)
                    property.SetValue(target, ParseMethod.MakeGenericMethod(property.PropertyType).Invoke(null, new object[] { value }));
            }
        }
    }
}
