// Reads one command a line from standard input (blank lines and # comments skipped) and prints what it could not do.
using System;
namespace Example {
public static class Program {
    public static void Main() {
        using var host=new Host();
        for(string line;(line=Console.ReadLine()?.Trim())!=null&&line!="quit";) {
            if(line.Length==0||line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            string problem=host.Run(line);
            if(problem!=null) Console.WriteLine("! " + problem);
        }
    }
}
}
