using UnityEngine;

namespace MideRel.Utils
{
    public static class TargetPlatformHelper
    {
        public static TargetPlatformType CurrentDeploymentPlatform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.Android:
                        return TargetPlatformType.Android;
                    case RuntimePlatform.IPhonePlayer:
                        return TargetPlatformType.iOS;
                    case RuntimePlatform.WindowsEditor:
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.LinuxEditor:
                        return TargetPlatformType.Editor;
                    default:
                        return TargetPlatformType.Standalone;
                }
            }
        }
    }
}
