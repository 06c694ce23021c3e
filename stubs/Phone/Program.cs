// Stand-in for the phone's home screen: starts the app, then takes one screen command a line from stdin until EOF or quit.
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Phone
{
	public static class Program
	{
		const string SharedName = "group.no.veltelio.safecall.nextofkin";

		/// <summary>Args: [--host HOST:PORT] [--idporten URL] [Extra=value ...] (launching intent extras).</summary>
		public static int Main(string[] args)
		{
			var extras = new Dictionary<string, string>();
			for (var i = 0; i < args.Length; i++)
			{
				if (args[i] == "--host" && i + 1 < args.Length) Preferences.Set("ApiHost", args[++i], SharedName);
				else if (args[i] == "--idporten" && i + 1 < args.Length) Preferences.Set("IdPortenEndpointUrl", args[++i], SharedName);
				else if (args[i].Contains('=')) extras[args[i].Split('=')[0]] = args[i].Substring(args[i].IndexOf('=') + 1);
				else { Console.Error.WriteLine("usage: Phone [--host HOST:PORT] [--idporten URL] [Extra=value ...]"); return 2; }
			}
			var phone = PhoneScreen.Boot(extras, Console.Out);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line == "quit") break;
				if (Console.IsInputRedirected) Console.WriteLine("> " + line);
				phone.Run(line);
			}
			return 0;
		}
	}
}
