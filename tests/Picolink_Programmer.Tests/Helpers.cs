// Test helpers: the main window started by Program.Main on a UI thread of its own, with its message boxes
// recorded and closed, and the stand-in Picolink (stubs/PicolinkStandIn) plugged in on /dev/ttyUSB0.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Picolink_Programmer.Tests
{
	/// <summary>
	/// Runs the assembly's own entry point, so the app starts as it does in use. Tests reach
	/// controls only through Do and Read.
	/// </summary>
	sealed class Window : IDisposable
	{
		public MainForm Form;
		readonly List<string> Messages = new List<string>();
		readonly Thread Ui;

		public Window()
		{
			Ui = new Thread(() => {
				// This WinForms timer ticks on the UI thread. The modal loop of an open message
				// box still dispatches it, so boxes close every 100 ms.
				System.Windows.Forms.Timer boxes = new System.Windows.Forms.Timer();
				boxes.Interval = 100;
				boxes.Tick += (s, e) => CloseMessageBoxes();
				boxes.Start();
				// Passing no arguments requires an entry point that takes no parameters.
				typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
				boxes.Dispose();
			});
			Ui.SetApartmentState(ApartmentState.STA);
			Ui.Start();
			Until(() => (Form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null);
			// Tests begin only once the form's handle exists and BufferData is set.
			Until(() => Form.IsHandleCreated && Get<byte[]>("BufferData") != null);
		}

		void CloseMessageBoxes()
		{
			foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToArray()) {
				// A box without this private field is recorded with its caption only.
				FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				lock (Messages) {
					// Recorded as "caption: text", the form that Message looks for.
					Messages.Add(box.Text + ": " + (text == null ? "" : text.GetValue(box)));
				}
				box.Close();
			}
		}

		public T Get<T>(string field)
		{
			// A wrong field name makes GetField give null, and this line then throws.
			return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public void Do(Action action)
		{
			Form.Invoke(action);
		}

		public T Read<T>(Func<T> read)
		{
			return (T)Form.Invoke(read);
		}

		public void Click(string button)
		{
			Do(() => Get<ToolStripButton>(button).PerformClick());
		}

		// Waits for the next message box with this caption, and for the job that showed it to end; gives its text.
		public string Message(string caption)
		{
			string found = null;
			Until(() => {
				lock (Messages) {
					// The first match is kept across polls and removed once. A later box with the
					// same caption is left for the next call.
					found = found ?? Messages.FirstOrDefault(m => m.StartsWith(caption + ": "));
					Messages.Remove(found);
				}
				return found != null && !Get<bool>("IsRunning");
			});
			// Drops the "caption: " prefix.
			return found.Substring(caption.Length + 2);
		}

		public static void Until(Func<bool> condition, int seconds = 30)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition()) {
				// Fails the test once the limit is passed (30 s by default).
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
				Thread.Sleep(50);
			}
		}

		public void Dispose()
		{
			// The form may already be closed, as after Esci.
			if (!Form.IsDisposed) {
				Do(() => Form.Close());
			}
			Ui.Join(10000);
		}
	}

	sealed class Device : IDisposable
	{
		const string Port = "/dev/ttyUSB0";
		readonly string Far = Path.Combine(Path.GetTempPath(), "picolink-test-device");
		readonly Process Socat;
		readonly Process StandIn;
		string LastMemory;

		// The device's port, and the stand-in on its far end when it answers.
		public Device(bool answers = true, byte firmware = 12, byte hardware = 21)
		{
			if (Environment.GetEnvironmentVariable("PICOLINK_SERIAL_ENV") == null) {
				throw new InvalidOperationException("Run the tests through stubs/serial-env.sh: Cerca would open the machine's own /dev/ttyS*.");
			}
			// socat links a pseudo-terminal pair: the app opens Port and the device side uses Far.
			// raw and echo=0 pass the records through unchanged and unechoed.
			Socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + Far);
			Window.Until(() => File.Exists(Far) && File.Exists(Port), 10);
			if (answers) {
				string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PicolinkStandIn.exe");
				ProcessStartInfo start = new ProcessStartInfo("mono", exe + " " + Far + " " + firmware + " " + hardware);
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				StandIn = Process.Start(start);
				// Only the last printed line is kept. Before the first one, LastMemory is null and
				// Memory throws.
				StandIn.OutputDataReceived += (s, e) => { if (e.Data != null) LastMemory = e.Data; };
				StandIn.BeginOutputReadLine();
			}
		}

		// The first 84 bytes of the stand-in's memory, as it last printed them.
		public byte[] Memory
		{
			get {
				string hex = LastMemory;
				// Two hex characters per byte: 168 characters give 84 bytes.
				return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
			}
		}

		// The test plays the device's end: each record gets the stand-in's answer, unless answer(record, memory)
		// gives another. Memory starts erased.
		public void Play(Func<byte[], byte[], string> answer)
		{
			Type standIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PicolinkStandIn.exe")).GetType("PicolinkStandIn.Program");
			MethodInfo read = standIn.GetMethod("ReadRecord", BindingFlags.NonPublic | BindingFlags.Static);
			MethodInfo standInAnswer = standIn.GetMethod("Answer", BindingFlags.NonPublic | BindingFlags.Static);
			byte[] memory = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();
			Thread device = new Thread(() => {
				try {
					using (FileStream input = new FileStream(Far, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (FileStream port = new FileStream(Far, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) {
						while (true) {
							byte[] record = (byte[])read.Invoke(null, new object[] { input });
							byte[] bytes = Encoding.ASCII.GetBytes(answer(record, memory) ?? (string)standInAnswer.Invoke(null, new object[] { record, memory, (byte)12, (byte)21 }));
							port.Write(bytes, 0, bytes.Length);
							port.Flush();
						}
					}
				} catch (Exception) {
					// the port went away at the test's end
				}
			});
			// A background thread, so its blocked read does not keep the test process alive.
			device.IsBackground = true;
			device.Start();
		}

		// The device stops answering: its port stays.
		public void Stop()
		{
			Kill(StandIn);
		}

		// The device's port goes away.
		public void Unplug()
		{
			Kill(Socat);
		}

		// SIGTERM, so that socat removes its links.
		static void Kill(Process process)
		{
			if (process != null && !process.HasExited) {
				Process.Start("kill", process.Id.ToString()).WaitForExit();
				process.WaitForExit();
			}
		}

		public void Dispose()
		{
			Stop();
			Unplug();
			// Waits until socat has removed its link, so the next Device finds no port.
			Window.Until(() => !File.Exists(Port), 10);
		}
	}
}
