/*
 * Holds one IVPathManager for the vision code, built by default from the shared settings' vision
 * settings or supplied by the caller.
 */
using System;
using System.Runtime.Versioning;
using GALMEZA.Settings.Manager;
using GALMEZA.Vision.Interfaces.Managers;
using GALMEZA.Vision.Managers;

namespace GALMEZA.Vision.Services;

[SupportedOSPlatform("Windows")]
public class PathManagerService
{
    public readonly IVPathManager Manager;

    /// <summary>
    /// Both construction paths pass through here, so a null manager always throws
    /// ArgumentNullException.
    /// </summary>
    private PathManagerService(IVPathManager manager)
    {
        Manager = manager ?? throw new ArgumentNullException(nameof(manager));
    }

    public PathManagerService() : this(new VPathManager(SettingsManager.Instance.VisionSettings))
    {
    }

    /// <summary>
    /// Lets callers inject their own path manager in place of the default.
    /// </summary>
    public static PathManagerService WithCustomPathManager(IVPathManager manager)
    {
        return new PathManagerService(manager);
    }
}
