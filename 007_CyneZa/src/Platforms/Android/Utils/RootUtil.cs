/*
 * Reports whether the device looks rooted by running three checks in order and stopping at the
 * first match. The checks are build tags containing "test-keys", the existence of any listed su or
 * Superuser file, and whether running "which su" prints any line. MainActivity treats a true
 * result as unsupported and closes itself.
 */
using Android.OS;
using Java.IO;
using Java.Lang;


namespace CyneZa.Platforms.Android.Utils
{
    public class RootUtil
    {
        public static bool IsDeviceRooted()
        {
            return CheckRootMethod1() || CheckRootMethod2() || CheckRootMethod3();
        }

        // Method 1: Check for test-keys
        private static bool CheckRootMethod1()
        {
            string buildTags = Build.Tags;
            return buildTags != null && buildTags.Contains("test-keys");
        }

        // Method 2: Check for common root files
        private static bool CheckRootMethod2()
        {
            string[] paths = {
            "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su",
            "/system/xbin/su", "/data/local/xbin/su", "/data/local/bin/su",
            "/system/sd/xbin/su", "/system/bin/failsafe/su", "/data/local/su", "/su/bin/su"
        };

            foreach (var path in paths)
            {
                if (new File(path).Exists())
                    return true;
            }
            return false;
        }

        // Method 3: Attempt to execute "su"
        private static bool CheckRootMethod3()
        {
            Java.Lang.Process process = null;
            try
            {
                // If the which binary is absent, Exec throws; the catch turns that into false
                // instead of a root finding.
                process = Java.Lang.Runtime.GetRuntime().Exec(new string[] { "/system/xbin/which", "su" });
                BufferedReader reader = new BufferedReader(new InputStreamReader(process.InputStream));

                // which prints a path only when it finds su, so any output line counts as rooted,
                // while empty output gives null.
                if (reader.ReadLine() != null)
                {
                    return true;
                }

                return false;
            }
            catch (Java.Lang.Exception)
            {
                return false;
            }
            finally
            {
                // The process is destroyed on every path, including the early returns and the
                // caught exception.
                if (process != null)
                {
                    process.Destroy();
                }
            }
        }
    }
}
