// Stand-in phone: installs and boots the app on a stand-in of Android, shows its screens as text
// and takes typed commands, one a line (see README.md). Its data folder is the first argument,
// else phone-data in the current folder.
using System;
using System.Globalization;
using StandIn;

namespace Device
{
	/// <summary>
	/// Reads commands from standard input one line at a time and runs each on the phone. It prints
	/// the screen after most of them, and prints the message of the listed exception kinds so the
	/// loop goes on.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			var phone = new Phone(args.Length > 0 ? args[0] : "phone-data", typeof(BravaTra.Droid.Activities.Home).Assembly);
			phone.Output = line => Console.WriteLine("* " + line);
			phone.Boot();
			Console.WriteLine(phone.Screen());

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException("usage: see README.md");
				try
				{
					switch (words[0])
					{
						case "quit": return;
						case "screen": break;
						case "tap":
							var target = Arg(1).Split('#');
							phone.Tap(target[0], target.Length > 1 ? int.Parse(target[1]) : 1);
							break;
						case "type": phone.Type(Arg(1), words.Length > 2 ? words[2] : ""); break;
						case "menu": phone.Menu(Arg(1)); break;
						case "dialog": phone.DialogButton(Arg(1) == "positive"); break;
						case "back": phone.Back(); break;
						case "start": phone.Start(Arg(1)); break;
						case "set": phone.Set(Arg(1), Arg(2)); break;
						case "activity": phone.ReportActivity(Arg(1), int.Parse(Arg(2))); break;
						case "location": phone.ReportLocation(float.Parse(Arg(1), CultureInfo.InvariantCulture)); break;
						case "notifications": Console.WriteLine(phone.NotificationsText()); continue;
						case "notification": phone.PressNotification(line.Trim().Substring("notification".Length).Trim()); break;
						case "prefs": Console.WriteLine(phone.PreferencesText(words.Length > 1 ? words[1] : null)); continue;
						case "stop-service": phone.StopService(Arg(1)); break;
						case "wait": phone.Wait(double.Parse(Arg(1), CultureInfo.InvariantCulture)); break;
						default: Console.WriteLine("unknown command: " + words[0]); continue;
					}
					Console.WriteLine(phone.Screen());
				}
				catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException || e is NotFoundException || e is InvalidCastException)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
		}
	}
}
