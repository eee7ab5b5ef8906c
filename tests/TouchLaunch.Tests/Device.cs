using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TouchLaunch;

namespace TouchLaunch.Tests
{
    /// <summary>
    /// What the tests need of the device and of the program's insides: the \Windows folder filled
    /// from stubs/Windows, a shell on PATH that records what it is handed, private members, mouse
    /// input and the message loop.
    /// </summary>
    static class Device
    {
        public static string ExeFolder
        {
            get { return Path.GetDirectoryName(typeof(mainForm).Assembly.Location); }
        }

        /// <summary>
        /// The form as the program starts it, with the stand-in Start Menu in /Windows.
        /// </summary>
        public static mainForm NewForm()
        {
            string stubs = ExeFolder;
            while (!Directory.Exists(Path.Combine(stubs, "stubs"))) { stubs = Path.GetDirectoryName(stubs); }
            string source = Path.Combine(stubs, "stubs", "Windows");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = "/Windows" + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target)) { File.Copy(file, target); }
            }
            return new mainForm();
        }

        /// <summary>
        /// Puts a shell first on PATH that appends each call's arguments to the returned file.
        /// </summary>
        public static string RecordShell()
        {
            string folder = Path.Combine(Path.GetTempPath(), "shell" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "xdg-open");
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$@\" >> \"" + folder + "/log\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
            return Path.Combine(folder, "log");
        }

        /// <summary>
        /// The recorded calls, waiting up to five seconds for the first and a moment for the others.
        /// </summary>
        public static string Recorded(string log)
        {
            for (int i = 0; i < 50 && !File.Exists(log); i++) { Thread.Sleep(100); }
            Thread.Sleep(300);
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        const BindingFlags Inside = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, Inside).Invoke(target, args);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Inside).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Inside).SetValue(target, value);
        }

        public static void Mouse(Control control, string what, MouseButtons button, int x, int y)
        {
            typeof(Control).GetMethod("OnMouse" + what, Inside).Invoke(control, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        public static void Tap(Control control, int x, int y)
        {
            Mouse(control, "Down", MouseButtons.Left, x, y);
            Mouse(control, "Up", MouseButtons.Left, x, y);
        }

        /// <summary>
        /// Runs the message loop, and so the timers, for a while.
        /// </summary>
        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// Keeps a copy of a file of the program's folder and puts it back.
    /// </summary>
    class Restore : IDisposable
    {
        readonly string path;
        readonly byte[] content;

        public Restore(string relativePath)
        {
            path = Path.Combine(Device.ExeFolder, relativePath);
            content = File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Dispose()
        {
            if (content != null) { File.WriteAllBytes(path, content); } else { File.Delete(path); }
        }
    }
}
