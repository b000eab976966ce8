using System;

namespace dBadge2_Upgrade_Utility.CommandLineModel
{
    public static class CommandLine
    {
        /// <summary>
        /// True when the program was started with "/name"; the case of the name does not matter.
        /// </summary>
        public static bool ParameterExists(string name)
        {
            string[] args = Environment.GetCommandLineArgs();
            // The first one is the program itself.
            for (int i = 1; i < args.Length; i++)
            {
                if (string.Equals(args[i], "/" + name, StringComparison.OrdinalIgnoreCase))
                {
                    return (true);
                }
            }
            return (false);
        }
    }
}
