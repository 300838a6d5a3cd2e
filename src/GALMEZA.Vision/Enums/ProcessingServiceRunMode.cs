namespace GALMEZA.Vision.Enums
{
    /// <summary>
    /// Members take implicit values from zero, so Edit is the default; reordering changes them.
    /// </summary>
    public enum ProcessingServiceRunMode
    {
        Edit,   // Allows editing processes, creating new ones, deleting existing ones, etc. Used within the VTBUilder while in process creation or editing mode.
        Run,    // Allows running processes, but not editing them. Used within the VRunner once the processes have been configured.
        Learning // Returns the step's pre-processed image only, without processing it.
    }
}
