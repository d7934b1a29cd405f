/*
 * Drives a native shapefile-translation library from the console through P/Invoke. Main first
 * checks that the library loads, then parses the switches into four static StringBuilder fields.
 * Only after parsing does it act on them, in a fixed order: alternate directory, unlock,
 * translation, shapefile info, whatever order the switches were typed in. The version switch is
 * the exception and prints as soon as it is parsed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DLLtester
{
    class Program
    {
        //-------------   PInvoke -------------------//
        const string dllName = "a2c32.dll";

        /// <summary>
        /// The mode argument selects the action in this program: 1 unlocks, 2 sets the alternate
        /// directory, 3 writes the version into the buffer.
        /// </summary>
        [DllImport(dllName, ExactSpelling = false)]
        static extern int init_arcv2cad(System.Text.StringBuilder s, int i);

        [DllImport(dllName, ExactSpelling = false)]
        static extern int exec_arcv2cad(System.Text.StringBuilder s, int i);

        /// <summary>
        /// Takes a raw pointer to the struct, which is why this declaration and its caller are
        /// unsafe and the project must allow unsafe code.
        /// </summary>
        [DllImport(dllName, ExactSpelling = false)]
        unsafe static extern int info_shapefile(System.Text.StringBuilder s, ShapefileTag* shapeFileTag);

        /// <summary>
        /// Fills the two builders and the two ref ints for the field at a zero-based index; the
        /// caller loops it over the field count reported by info_shapefile.
        /// </summary>
        [DllImport(dllName, ExactSpelling = false)]
        static extern int info_dbf_field(int index,
                                         System.Text.StringBuilder fieldName,
                                         System.Text.StringBuilder type,
                                         ref int length, ref int ndec);

        /// <summary>
        /// The native side writes into this through a pointer, so field order and types define the
        /// memory layout it fills; reordering or retyping a field shifts every value after it. C#
        /// structs default to sequential layout, which keeps declaration order.
        /// </summary>
        private struct ShapefileTag
        {
            public int shp_type;       /* Shape type                       */
            public int nrecords;       /* Number of records                */
            public int ndbase_fields;  /* Number of fields in dBASE file   */

            public double xmin;  /* Rectangular extents of shape  */
            public double ymin;
            public double zmin;  /* 3D extents of shape           */
            public double mmin;  /* 3D extents of shape           */
            public double xmax;
            public double ymax;
            public double zmax;  /* 3D extents of shape           */
            public double mmax;  /* 3D extents of shape           */
        }
        //-------------   Locals -------------------//

        static StringBuilder alternateDirectory = null; // will only change when Command-line option is used
        /// <summary>
        /// Each of these stays null unless its switch appears, and Main tests them for null to
        /// decide which steps run. A repeated switch overwrites the earlier value, so the last one
        /// wins.
        /// </summary>
        static StringBuilder unlockCode = null;         // will only change when Command-line option is used
        static StringBuilder shapeFilePathName = null;  // will only change when Command-line option is used
        static StringBuilder execParameter = null;      // will only change when Command-line option is used

        //-------------   Main Routines -------------------//

        static void Main(string[] args)
        {
            Console.WriteLine("Arcv2CAD DLL Sample and Test Module:");

            // Runs before argument parsing, so a missing library ends the program before anything
            // else happens, even before the help text for an empty command line.
            checkDllLoaded();

            /// check arguments
            interpretCommandLine(args);

            /// handle options
            if (alternateDirectory != null)
            {
                setAlternateDir(alternateDirectory);
            }

            if (unlockCode != null)
            {
                unlockDLL(unlockCode);
            }

            // Translation runs after unlocking, so any key given with /1 has already been passed
            // to the library when exec_arcv2cad runs.
            if (execParameter != null)
            {
                exec();
            }

            if (shapeFilePathName != null)
            {
                info();
            }
        }

        /// check to see if the DLL is loaded

        static void checkDllLoaded()
        {
            try
            {
                // The version query (mode 3) doubles as a load probe: the runtime loads the DLL on
                // the first call to an import, so a missing file surfaces here as
                // DllNotFoundException. The 255-character buffer receives the version and is
                // discarded.
                init_arcv2cad(new System.Text.StringBuilder(255), 3);
                Console.WriteLine("Loaded DLL");
            }
            catch (DllNotFoundException)
            {
                Console.WriteLine("The dll a2c32.dll could not be found.");
                Console.Write("Press Enter...");
                Console.Read();
                Environment.Exit(0);
            }
        }

        /// interpret the commandline

        private static void interpretCommandLine(string[] args)
        {
            StringBuilder ret_string;


            /// no or inappropriate usage -- print usage and exit
            if (args.Length == 0
                || args.Length == 1 && (args[0].ToUpper().Equals("/HELP") || args[0].Equals("/?")))
            {
                // No arguments, or a single /help in any letter case or /?, prints usage and exits
                // before any switch is processed.
                usage();
                Environment.Exit(0);
            }
            // The switch kind is the second character of each argument, and Substring(3) drops the
            // first three characters as prefix, digit and separator; the first and third
            // characters are not examined. Example: /0=C:\tmp\streets.shp gives "0" and the value
            // C:\tmp\streets.shp.
            foreach (string arg in args)
            {
                /// handle a parameter
                if (arg.Length > 2 && arg.Substring(1, 1).Equals("0")) // DLL_exec parameters
                    execParameter = new StringBuilder(arg.Substring(3));
                else if (arg.Length > 2 && arg.Substring(1, 1).Equals("1")) // DLL_unlock_key
                    unlockCode = new StringBuilder(arg.Substring(3));
                else if (arg.Length > 2 && arg.Substring(1, 1).Equals("2")) // alternate directory
                    alternateDirectory = new StringBuilder(arg.Substring(3));
                else if (arg.Length > 1 && arg.Substring(1, 1).Equals("3")) // DLL_version
                {
                    // /3 only needs length 2 since it takes no value. The version prints
                    // immediately during parsing, before any other switch is acted on, once per
                    // occurrence.
                    ret_string = new StringBuilder(255);
                    init_arcv2cad(ret_string, 3);
                    Console.WriteLine(ret_string.ToString());
                }
                else if (arg.Length > 2 && arg.Substring(1, 1).Equals("4")) //  shapeFileInfo
                {
                    shapeFilePathName = new StringBuilder(arg.Substring(3));
                }
                else
                {
                    // An argument shorter than three characters (other than /3) or with an unknown
                    // second character ends the program here, so switches parsed earlier are never
                    // acted on.
                    Console.WriteLine("Incorrect parameter usage: " + arg);
                    usage();
                    Environment.Exit(0);
                }
            }
        }

        /// print command-line usage information

        private static void usage()
        {
            Console.WriteLine("\nUsage: DLLtester /n[=value] ...\n");
            Console.WriteLine("  /0=parameters to exec_arcv2cad");
            Console.WriteLine("  /1=DLL_unlock_code (for Trial use  /1=DEVMODE )");
            Console.WriteLine("  /2=alternate directory");
            Console.WriteLine("  /3  (no param) return DLL version.");
            Console.WriteLine("  /4=shapefile_pathname  (get info on shapefile)\n");

            Console.WriteLine("  Example:  Display Arcv2CAD DLL version.\n");
            Console.WriteLine("     DLLtester /3\n");
            Console.WriteLine("  Example:  Translate 'streets.shp', passing unlock code.\n");
            Console.WriteLine("     DLLtester /0=C:\\tmp\\streets.shp /1=123ABCDEF\n");
            Console.WriteLine();
            Console.WriteLine("**NOTE** When using a path that contains spaces, the command prompt shell makes");
            Console.WriteLine(" things more complicated.");
            Console.WriteLine("\n If DLLtester.exe is in the folder \\C:\\dll tester\\ then you need to use more");
            Console.WriteLine(" quotation marks and the full path name.");
            Console.WriteLine(" e.g.");
            // The doubled quotes keep literal quotes inside the /0 value, so the path with spaces
            // reaches exec_arcv2cad still quoted. /4 passes the bare path and needs only one pair.
            Console.WriteLine(" DLLtester /1=123ABCDEF /0=\" \"\"C:\\dll tester\\Somefile.shp\"\" \"");
            Console.WriteLine(" DLLtester /1=123ABCDEF /4=\"C:\\dll tester\\Somefile.shp\"");

        }

        //---------------------- main function subroutines -----------------------//

        /// set the alternate directory. This is where DLL will look for shapefiles, dbf, and prj files.

        private static void setAlternateDir(StringBuilder s)
        {
            Console.WriteLine("\nSet Alternate directory to: " + s.ToString());
            // Mode 2 passes the directory string itself as the buffer argument.
            init_arcv2cad(s, 2);
        }

        /// unlock DLL. This may need to be done more than once.

        private static void unlockDLL(StringBuilder s)
        {
            // if no key given, use trial key
            if (s.Equals(null))
                unlockCode = new StringBuilder("demo");
            Console.WriteLine("\nUnlock DLL using code: " + s.ToString());
            // Mode 1 submits the code. The return value is only printed, not tested, so the later
            // steps run whatever it is.
            int ret = init_arcv2cad(s, 1);
            Console.WriteLine("Return code from attempt to unlock is " + ret.ToString());
        }

        /// get info on a shapefile

        private unsafe static void info()
        {
            Console.WriteLine("\nGet Info on Shapefile:");
            Console.WriteLine("Shapefile Pathname: {0}", shapeFilePathName.ToString());

            int ret = 0;
            int length = 0;
            int ndec = 0;
            /// Create enough space for 255 characters + one trailing null
            System.Text.StringBuilder fieldName = new System.Text.StringBuilder(256);
            System.Text.StringBuilder type = new System.Text.StringBuilder();
            ShapefileTag info = new ShapefileTag();
            // info is a local struct, so taking its address with & needs no pinning; the native
            // call writes the header values into it.
            ret = info_shapefile(shapeFilePathName, &info);

            Console.WriteLine("return value is " + ret);
            Console.WriteLine("path name is " + shapeFilePathName);
            // Only the x/y extents, record count and field count are printed; the shape type and
            // z/m ranges are filled but not shown.
            Console.WriteLine("info.xmin == " + info.xmin);
            Console.WriteLine("info.ymin == " + info.ymin);
            Console.WriteLine("info.xmax == " + info.xmax);
            Console.WriteLine("info.ymax == " + info.ymax);
            Console.WriteLine("info.nrecords == " + info.nrecords);
            Console.WriteLine("info.ndbase_fields == " + info.ndbase_fields);

            // The loop bound comes from the struct, so a zero or negative field count prints no
            // fields. The same builders and ints are reused on each pass, and each call overwrites
            // the previous field's values.
            for (int i = 0; i < info.ndbase_fields; i++)
            {
                info_dbf_field(i, fieldName, type, ref length, ref ndec);

                Console.WriteLine("Name  : " + fieldName);
                Console.WriteLine("Type  : " + type.ToString());
                Console.WriteLine("Length: " + length.ToString());
                Console.WriteLine("Decimal Places: " + ndec + "\n");
            }
        }

        /// execute the parameters given

        private static void exec()
        {
            Console.WriteLine("\nCall exec_arcv2cad:");
            Console.WriteLine("Parameter: " + execParameter.ToString());
            // The whole /0 value is passed as one string with 0 as the second argument; the return
            // code is printed but not interpreted.
            int ret = exec_arcv2cad(execParameter, 0);
            Console.WriteLine("Return from exec() is: " + ret);
        }


    }
}
