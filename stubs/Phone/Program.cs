// Stands in for the phone: the console phone. It starts the app's assembly on the phone runtime,
// prints the screen after the start and after each input line, and passes the input on.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using PhoneStandIn;

string data = "phone-data", share = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data")
        data = args[i + 1];
    else if (args[i] == "--share")
        share = args[i + 1];
}

if (share != null && !File.Exists(share))
{
    Console.WriteLine("no such file: " + share);
    return 1;
}

TextReader input = Console.In;
PhoneRuntime.Output = Console.WriteLine;
PhoneRuntime.MessageBoxAnswer = (caption, text, button) =>
{
    Console.WriteLine("message " + caption + ": " + text + (button == MessageBoxButton.OK ? " [OK]" : " [OK/Cancel]"));
    return (input.ReadLine() ?? "").Trim().ToLowerInvariant() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
};
PhoneRuntime.PhotoAnswer = prompt =>
{
    Console.WriteLine(prompt + ":");
    return (input.ReadLine() ?? "").Trim();
};

try
{
    PhoneRuntime.Start(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "App.dll")), data, share);
    Console.WriteLine(PhoneRuntime.Screen());
    string line;
    while (!PhoneRuntime.Closed && (line = input.ReadLine()) != null)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] two = rest.Split(' ', 2);
        try
        {
            switch (words[0])
            {
                case "tap": PhoneRuntime.Tap(rest); break;
                case "type": PhoneRuntime.Type(two[0], two.Length > 1 ? two[1] : ""); break;
                case "bar": PhoneRuntime.Bar(rest); break;
                case "back": PhoneRuntime.Back(); break;
                case "rotate": PhoneRuntime.Rotate(rest == "landscape"); break;
                case "doubletap": PhoneRuntime.DoubleTap(); break;
                case "flick": PhoneRuntime.Flick(Number(two[0]), Number(two[1])); break;
                case "drag": PhoneRuntime.Drag(Number(two[0]), Number(two[1])); break;
                case "": continue;
                default: throw new ArgumentException("unknown input " + words[0]);
            }
        }
        catch (Exception error) when (error is ArgumentException || error is FormatException || error is IndexOutOfRangeException)
        {
            Console.WriteLine("? " + error.Message);
            continue;
        }
        Console.WriteLine(PhoneRuntime.Screen());
    }
}
catch (InvalidOperationException error)
{
    Console.WriteLine(error.Message + ": " + error.InnerException);
    return 1;
}
return 0;

static double Number(string text)
{
    return double.Parse(text, CultureInfo.InvariantCulture);
}
