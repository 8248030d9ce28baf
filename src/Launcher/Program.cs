/*
 * Compiles a source file into a tape image with an external compiler, can merge it with other tape
 * images, and then opens the result in an emulator. Main chooses a build profile from the first
 * argument, and that profile fills the shared static fields. Each external step runs through
 * Ejecutar, which waits for the process to exit, so every step sees the files the step before it
 * wrote. Tool and folder locations come from environment variables, with fixed defaults when they
 * are unset.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Launcher
{
    class Program
    {
        // Functions
        static string accion = "CompilarMain";

        // Vars
        static bool enlazarTzx = false;
        static string mainFile = "";
        /// <summary>
        /// Names the tape that the emulator opens: the merged Master tape in the main profile, or
        /// the compiled tape itself for resources.
        /// </summary>
        static string masterFile = "";
        static string zxbPath = "";
        static string zxbParameters = "";
        static string sourcePath = "";
        static string tapeFilesPath = "";
        static string emulatorExe = "";
        static string tzxFile = "";
        static string tzxMerge = "";

        static int Main(string[] args)
        {
            tapeFilesPath = Environment.GetEnvironmentVariable("TAPEFILES_PATH") ?? @"D:\VSProjects\ZXSpectrum\Cuadragon\Cuadragon\Cuadragon\TapeFiles\";
            zxbPath = Environment.GetEnvironmentVariable("ZXB_PATH") ?? @"D:\ZX Spectrum\ZXBasic compiler\";
            emulatorExe = Environment.GetEnvironmentVariable("EMULATOR_EXE") ?? @"D:\ZX Spectrum\ZX Spin 0.7s\ZXSpin.exe";
            tzxMerge = Environment.GetEnvironmentVariable("TZXMERGE_PATH") ?? @"D:\ZX Spectrum\tzxutils\";

            if (args.Length > 0) accion = args[0];

            switch (accion)
            {
                case "CompilarMain":
                    mainFile = "Cuadragon";
                    masterFile = "Master";
                    sourcePath = Environment.GetEnvironmentVariable("SOURCE_PATH") ?? @"D:\VSProjects\ZXSpectrum\Cuadragon\Cuadragon\Cuadragon\ZxBasicFiles\";
                    zxbParameters = @"-O 3 -S 26000 -H 2900 --strict";
                    // Only the main profile merges, because its compiled tape is one part of a
                    // larger multi-part tape.
                    enlazarTzx = true;
                    break;

                case "CompilarRecursos":
                    mainFile = "ResourcesGenerator";
                    masterFile = mainFile;
                    sourcePath = Environment.GetEnvironmentVariable("SOURCE_PATH") ?? @"D:\VSProjects\ZXSpectrum\Cuadragon\Cuadragon\Cuadragon\Resources\";
                    zxbParameters = @"-a -O 0 --strict -B";
                    enlazarTzx = false;
                    break;
            }

            tzxFile = Path.Combine(tapeFilesPath, mainFile + ".tzx");
            Console.BackgroundColor = ConsoleColor.Gray;
            Console.ForegroundColor = ConsoleColor.Black;
            Console.Clear();

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Eliminando .tzx anteriores...");
            Console.ForegroundColor = ConsoleColor.Black;
            // Removing the old output first means the existence check after compiling shows
            // whether this run produced the file.
            if (File.Exists(tzxFile))
            {
                File.Delete(tzxFile);
            }

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Compilando...");
            Console.ForegroundColor = ConsoleColor.Black;

            // In the main profile this passes <source>\Cuadragon.zxbas -o <tapes>\Cuadragon.tzx
            // -T, followed by the profile options.
            Ejecutar(Path.Combine(zxbPath, "zxb.exe"), $@"{Path.Combine(sourcePath, mainFile)}.zxbas -o {Path.Combine(tapeFilesPath, mainFile)}.tzx -T " + zxbParameters, sourcePath);

            // The compiler's exit code is never read, so a missing output file is the only failure
            // signal.
            if (!File.Exists(tzxFile))
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("ERROR AL COMPILAR");
                return -1;
            }

            // Mergeamos
            if (enlazarTzx)
            {
                Console.ForegroundColor = ConsoleColor.Blue;
                Console.WriteLine("Generando tzx...");
                Console.ForegroundColor = ConsoleColor.Black;


                string fileMaster = Path.Combine(tapeFilesPath, "Master.tzx");
                if (File.Exists(fileMaster)) File.Delete(fileMaster);

                // Runs in the tape folder so the bare file names resolve there. The parts are
                // joined in order: loader, screen, program, resources.
                Ejecutar(Path.Combine(tzxMerge, "tzxmerge.exe"),
                    @"-o ""Master.tzx"" ""Loader.tzx"" ""Screen.tzx"" ""Cuadragon.tzx"" ""Resources.tzx""",
                    tapeFilesPath);
            }

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Ejecutando...");
            Console.ForegroundColor = ConsoleColor.Black;

            // Ejecutamos
            Ejecutar(emulatorExe, "\"" + Path.Combine(tapeFilesPath, masterFile + ".tzx\""), tapeFilesPath);
            // Reached only after the emulator closes, since Ejecutar waits for it.
            return 0;
        }

        /// <summary>
        /// Prints the working directory and command, then starts exe there and blocks until it
        /// exits. The exit code is ignored.
        /// </summary>
        private static void Ejecutar(string exe, string argumentos, string path)
        {
            Console.WriteLine($"{path}> {exe} {argumentos}");

            Process p = new Process();
            ProcessStartInfo info = new ProcessStartInfo { Arguments = argumentos, FileName = exe, WorkingDirectory = path };
            p.StartInfo = info;
            p.Start();
            p.WaitForExit();
        }
    }
}
