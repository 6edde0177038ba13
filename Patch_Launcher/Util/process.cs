/*
 * Launches programs through the shell with the "runas" verb, reporting success as a boolean, and
 * finds running processes by name. The shorter Start and Running overloads pass null for what they
 * omit and forward to the full overloads. When an exit callback is given, the process raises
 * Exited and the callback is queued on the WPF application's dispatcher, with the exit code in
 * Start's case.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Patch_Launcher.Util {
	public static class Process {
		public static bool Start(string fileName) {

			return Start(fileName, null, null, null);
		}

		public static bool Start(string fileName, string arguments) {

			return Start(fileName, arguments, null, null);
		}

		public static bool Start(string fileName, string arguments, Action<int> onClosed) {

			return Start(fileName, arguments, onClosed, null);
		}

		public static bool Start(string fileName, string arguments, string workingDirectory) {

			return Start(fileName, arguments, null, workingDirectory);
		}

		public static bool Start(string fileName, string arguments, Action<int> onClosed, string workingDirectory) {
			var process = new System.Diagnostics.Process {
				StartInfo = {
					WorkingDirectory = workingDirectory,
					UseShellExecute = true,
					Arguments = arguments,
					FileName = fileName,
					Verb = "runas"
				},
				EnableRaisingEvents = onClosed != null
			};
			try {
				// The handler is attached before Start; ExitCode is read when Exited fires and
				// handed to the callback on the UI dispatcher.
				if (onClosed != null) process.Exited += (s, e) => System.Windows.Application.Current.Dispatcher.BeginInvoke(onClosed, process.ExitCode);
				process.Start();
			} catch {
				// Any failure to start, such as a refused elevation prompt or a missing file,
				// becomes false instead of an exception.
				return false;
			}
			return true;
		}

		public static bool Running(string name) {

			System.Diagnostics.Process process;
			return Running(name, null, out process);
		}

		public static bool Running(string name, Action callback) {

			System.Diagnostics.Process process;
			return Running(name, callback, out process);
		}

		public static bool Running(string name, out System.Diagnostics.Process process) {

			return Running(name, null, out process);
		}

		public static bool Running(string name, Action callback, out System.Diagnostics.Process process) {
			// Only the first process with that name is used, in the order GetProcessesByName
			// returns them.
			process = System.Diagnostics.Process.GetProcessesByName(name).FirstOrDefault();
			if (process == null) return false;
			if (callback == null) return true;
			process.EnableRaisingEvents = true;
			process.Exited += (s, e) => System.Windows.Application.Current.Dispatcher.BeginInvoke(callback);
			return true;
		}
	}
}
