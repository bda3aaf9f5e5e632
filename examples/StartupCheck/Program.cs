/*
 * Checks at start-up whether a piece of software is licensed on this machine, using the four
 * command-line arguments. The exit code is 2 for wrong usage, 1 for no licence and 0 for a valid
 * one.
 */
using System;

using DORRENO.CALTANOR.Common.Licensing;



namespace StartupCheck

{

    /// <summary>

    /// Checks the licence at start-up, as a program using the library does

    /// </summary>

    internal static class Program

    {

        [STAThread]

        private static int Main(string[] args)

        {

            if (args.Length != 4)

            {

                Console.WriteLine("usage: StartupCheck <machine id> <software code> <software name> <version>");

                return 2;

            }

            // The using block disposes the LicenseInterface on both return paths.
            using (var licensing = new LicenseInterface())

            {

                if (!licensing.CheckLicenseValidity(args[0], args[1], args[2], args[3]))

                {

                    Console.WriteLine(args[2] + " is not licensed on this machine.");

                    return 1;

                }

                // License is read only after CheckLicenseValidity has returned true.
                Console.WriteLine(args[2] + " is licensed to " + licensing.License.Email + " until " + licensing.License.Expiration.ToShortDateString() + ".");

                return 0;

            }

        }

    }

}
