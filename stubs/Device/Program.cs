// Stand-in for the phone: launches MainActivity as Android would, prints the current page as text and takes
// typed commands. A renderer stand-in, plain: "help" lists the commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LantaVel.Droid;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

static class Program
{
    static AlertArguments alert;
    static PromptArguments prompt;

    /// <summary>Arguments KEY=VALUE set the app's preferences first, such as android_id=device-2 for a second phone.</summary>
    static async Task Main(string[] args)
    {
        foreach (var arg in args.Where(a => a.Contains('=')))
            Xamarin.Essentials.Preferences.Set(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
        MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Program), Page.AlertSignalName, (p, a) => alert = a);
        MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Program), Page.PromptSignalName, (p, a) => prompt = a);
        var activity = await FormsAppCompatActivity.Launch<MainActivity>();
        Console.WriteLine(await MainLooper.InvokeAsync(async () => Screen.Print(alert, prompt)));
        await Task.Delay(500);
        while (true)
        {
            await Task.Delay(300);
            Console.WriteLine(await MainLooper.InvokeAsync(async () => Screen.Print(alert, prompt)));
            Console.Write("> ");
            var line = Console.ReadLine();
            if (line == null || line == "quit")
                return;
            var (verb, rest) = Split(line.Trim());
            if (verb == "sleep") { Android.OS.PowerManager.ScreenOn = false; await activity.Sleep(); continue; }
            if (verb == "resume") { Android.OS.PowerManager.ScreenOn = true; await activity.Wake(); continue; }
            var said = await MainLooper.InvokeAsync(async () => Command(verb, rest));
            if (said != null)
                Console.WriteLine(said);
        }
    }

    static (string, string) Split(string line)
    {
        var i = line.IndexOf(' ');
        return i < 0 ? (line, "") : (line.Substring(0, i), line.Substring(i + 1).Trim());
    }

    static string Command(string verb, string rest)
    {
        switch (verb)
        {
            case "tap": return Screen.Tap(rest) ? null : "nothing to tap: " + rest;
            case "type":
                var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                for (var n = words.Length; n > 0; n--)
                    if (Screen.Type(string.Join(" ", words.Take(n)), string.Join(" ", words.Skip(n))))
                        return null;
                return "no entry named " + rest;
            case "scan": Syvatec.Forms.BarcodeReaderService.Read(rest); return null;
            case "swipe":
                var (row, offset) = Split(rest);
                return Screen.Swipe(row, double.TryParse(offset, out var o) ? o : 500) ? null : "no row " + row;
            case "yes":
            case "no":
            case "answer":
                if (prompt != null) { var p = prompt; prompt = null; p.SetResult(verb == "answer" ? rest : null); return null; }
                if (alert != null) { var a = alert; alert = null; a.SetResult(verb == "yes" || (verb == "answer" && rest == a.Accept)); return null; }
                return "no alert";
            case "refresh": return Screen.Refresh() ? null : "nothing to refresh";
            case "back": Screen.Back(); return null;
            case "menu": return Screen.Menu(rest) ? null : "no menu entry " + rest;
            case "tab": Shell.Current.GoToAsync("//main/" + rest); return null;
            case "set":
                var (key, value) = Split(rest);
                Xamarin.Essentials.Preferences.Set(key, value);
                return null;
            case "device": return Screen.DeviceState();
            default: return "commands: tap TEXT|NAME|action, type NAME TEXT, scan CODE, swipe ROW [OFFSET], refresh, yes, no, answer TEXT, back, menu ENTRY, tab ROUTE, sleep, resume, set SETTING VALUE, device, quit";
        }
    }
}
