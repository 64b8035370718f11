// Stand-in for the identity program (SyriVik.eXplorer.Identity.exe) that the service asks to vet a
// downloaded executable before it is copied into place. It is not the real program: it checks no
// signature, it only answers "trustexecutable PATH ..." with exit code 0 when PATH exists and 1
// when it does not; any other verb exits with 2. Mono splits a started program's arguments the way a
// shell does, which drops the backslashes of the Windows paths the service passes, so a PATH that is
// not found as given is matched against the files under the current folder with their separators
// taken out.
using System;
using System.IO;
using System.Linq;

namespace Stubs.Identity
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !string.Equals(args[0], "trustexecutable", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("usage: SyriVik.eXplorer.Identity.exe trustexecutable PATH [options]");
                return 2;
            }
            // The service writes Windows paths.
            var path = args[1].Replace('\\', Path.DirectorySeparatorChar);
            var trusted = File.Exists(path) || Directory.EnumerateFiles(".", "*", SearchOption.AllDirectories)
                .Any(f => f.Substring(2).Replace(Path.DirectorySeparatorChar.ToString(), "") == args[1]);
            Console.WriteLine("{0}: {1}", path, trusted ? "trusted" : "not found");
            return trusted ? 0 : 1;
        }
    }
}
