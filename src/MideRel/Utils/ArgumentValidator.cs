using System;

namespace MideRel.Utils
{
    public static class ArgumentValidator
    {
        public static void AssertNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void AssertNotNullOrEmpty(string argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            if (argument.Length == 0)
            {
                throw new ArgumentException("Argument must not be empty", argumentName);
            }
        }
    }
}
