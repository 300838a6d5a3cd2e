namespace GALMEZA.Vision.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("GALMEZA.Vision.Properties.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string HeaderIndex
        {
            get
            {
                return ResourceManager.GetString("HeaderIndex", resourceCulture);
            }
        }

        public static string HeaderName
        {
            get
            {
                return ResourceManager.GetString("HeaderName", resourceCulture);
            }
        }

        public static string HeaderVisionObject
        {
            get
            {
                return ResourceManager.GetString("HeaderVisionObject", resourceCulture);
            }
        }

        public static string InvalidStepSelection
        {
            get
            {
                return ResourceManager.GetString("InvalidStepSelection", resourceCulture);
            }
        }

        public static string LightingControllerUnavailable
        {
            get
            {
                return ResourceManager.GetString("LightingControllerUnavailable", resourceCulture);
            }
        }

        public static string Nest
        {
            get
            {
                return ResourceManager.GetString("Nest", resourceCulture);
            }
        }

        public static string NoCameraAssignedToProcess
        {
            get
            {
                return ResourceManager.GetString("NoCameraAssignedToProcess", resourceCulture);
            }
        }

        public static string OptionCapturedImage
        {
            get
            {
                return ResourceManager.GetString("OptionCapturedImage", resourceCulture);
            }
        }

        public static string OptionLiveCamera
        {
            get
            {
                return ResourceManager.GetString("OptionLiveCamera", resourceCulture);
            }
        }

        public static string OptionReferenceImage
        {
            get
            {
                return ResourceManager.GetString("OptionReferenceImage", resourceCulture);
            }
        }

        public static string ProcessReturnedNoData
        {
            get
            {
                return ResourceManager.GetString("ProcessReturnedNoData", resourceCulture);
            }
        }
    }
}
