/*
 * Drives the main window through Window against a Device on a pseudo-terminal pair, covering the
 * whole exchange with the dialer. Search (Cerca) identifies the device, writes its clock and reads
 * its parameters back, and Programma writes the form into memory at fixed addresses so that Leggi
 * restores it. Play swaps the answering process for a thread inside the test whose callback can
 * override single answers or edit memory before each one. This is how the failures are staged: no
 * answer, non-hex answers, a refused block, a stopped device and a vanished port.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Picolink_Programmer.Tests
{
	public class DeviceTests
	{
		/// <summary>
		/// Five bytes in the order the device stores its clock, day, month, two-digit year, hour
		/// and minute; 29 Feb 2028 at 14:05 gives 29, 2, 28, 14, 5.
		/// </summary>
		static byte[] Clock(DateTime t)
		{
			return new byte[] { (byte)t.Day, (byte)t.Month, (byte)(t.Year % 2000), (byte)t.Hour, (byte)t.Minute };
		}

		// Cerca, and the Leggi that follows it by itself.
		static void Search(Window w)
		{
			w.Click("BtnSearch");
			Assert.Equal("Lettura dei parametri di programmazione dal dispositivo eseguita con successo.", w.Message("LETTURA DATI"));
		}

		static bool DeviceEnabled(Window w)
		{
			// True only while the panel and both buttons are enabled together, so one disabled
			// control is enough to make it false.
			return w.Read(() => w.Get<Panel>("MainPanel").Enabled && w.Get<ToolStripButton>("BtnLoad").Enabled && w.Get<ToolStripButton>("BtnProgram").Enabled);
		}

		[Fact]
		public void SearchFindsTheDeviceSetsItsClockAndReadsIt()
		{
			using (Device device = new Device(firmware: 34, hardware: 21))
			using (Window w = new Window()) {
				// Values set before Cerca so that the assertions below can show that the read
				// replaced them with what the erased memory holds.
				w.Do(() => { w.Get<TextBox>("Txt_Numero1").Text = "123"; w.Get<NumericUpDown>("Num_DurataAvaria").Value = 5; });
				// Times taken on either side of Cerca, because the minute can roll over while it
				// runs; the clock must match one of the two.
				DateTime before = DateTime.Now;
				Search(w);
				DateTime after = DateTime.Now;

				Assert.Equal("Picolink hw 2.1, firmware ver.3.4", w.Read(() => w.Get<Label>("Lbl_Device").Text));
				// Memory holds the first 84 bytes as last printed, and addresses 1 to 5 are where
				// the clock write lands.
				byte[] clock = device.Memory.Skip(1).Take(5).ToArray();
				Assert.True(clock.SequenceEqual(Clock(before)) || clock.SequenceEqual(Clock(after)));
				Assert.True(DeviceEnabled(w));
				// the erased memory read back: no number, fault duration 0 and threshold 2 (0xFF is out of range)
				Assert.Equal("", w.Read(() => w.Get<TextBox>("Txt_Numero1").Text));
				Assert.Equal(0, w.Read(() => w.Get<NumericUpDown>("Num_DurataAvaria").Value));
				Assert.Equal(2, w.Read(() => w.Get<NumericUpDown>("Num_SogliaCredito").Value));
			}
		}

		static string Form(Window w)
		{
			// Every form field joined with "|", with the expiry reduced to its Checked flag and
			// dd/MM, so that two whole forms compare as one string.
			return w.Read(() => String.Join("|", w.Get<TextBox>("Txt_Codice").Text,
				w.Get<TextBox>("Txt_Numero1").Text, w.Get<TextBox>("Txt_Numero2").Text, w.Get<TextBox>("Txt_Numero3").Text, w.Get<TextBox>("Txt_Numero4").Text,
				w.Get<DateTimePicker>("Dtp_ScadenzaSim").Checked, w.Get<DateTimePicker>("Dtp_ScadenzaSim").Value.ToString("dd/MM"),
				w.Get<CheckBox>("Chk_CreditControl").Checked, w.Get<NumericUpDown>("Num_SogliaCredito").Value,
				w.Get<CheckBox>("Chk_AggiornamentoAuto").Checked, w.Get<NumericUpDown>("Num_AggiornamentoAuto").Value,
				w.Get<NumericUpDown>("Num_AudioOut").Value, w.Get<NumericUpDown>("Num_AudioIn").Value, w.Get<NumericUpDown>("Num_DurataAvaria").Value));
		}

		/// <summary>
		/// Zero months clears the auto-update box but still sets the count to at least 1; a null
		/// expiry unchecks the picker over a fixed date.
		/// </summary>
		static void Fill(Window w, string code, string[] numbers, DateTime? expiry, bool credit, int threshold, int months, int audioOut, int audioIn, int fault)
		{
			w.Do(() => {
				w.Get<TextBox>("Txt_Codice").Text = code;
				for (int n = 0; n < 4; n++) {
					w.Get<TextBox>("Txt_Numero" + (n + 1)).Text = numbers[n];
				}
				w.Get<DateTimePicker>("Dtp_ScadenzaSim").Value = expiry ?? new DateTime(2020, 6, 6);
				w.Get<DateTimePicker>("Dtp_ScadenzaSim").Checked = expiry.HasValue;
				w.Get<CheckBox>("Chk_CreditControl").Checked = credit;
				w.Get<NumericUpDown>("Num_SogliaCredito").Value = threshold;
				w.Get<CheckBox>("Chk_AggiornamentoAuto").Checked = months > 0;
				w.Get<NumericUpDown>("Num_AggiornamentoAuto").Value = Math.Max(months, 1);
				w.Get<NumericUpDown>("Num_AudioOut").Value = audioOut;
				w.Get<NumericUpDown>("Num_AudioIn").Value = audioIn;
				w.Get<NumericUpDown>("Num_DurataAvaria").Value = fault;
			});
		}

		[Fact]
		public void ProgramWritesTheFormAndReadGivesItBack()
		{
			using (Device device = new Device())
			using (Window w = new Window()) {
				Search(w);
				Fill(w, "123456", new[] { "3331234567", "0", "", "1234567890123456" }, new DateTime(2028, 2, 29), true, 5, 12, 3, 4, 7);
				string programmed = Form(w);
				w.Click("BtnProgram");
				Assert.Equal("Programmazione parametri nel dispositivo eseguita con successo.", w.Message("PROGRAMMAZIONE DATI"));

				// Expected absolute addresses 6 to 83: the code at 6, four 16-byte number slots at
				// 12, 28, 44 and 60 (the empty third slot stays 0xFF), then eight bytes from 76
				// that start with the expiry day and month.
				byte[] expected = new byte[78];
				for (int i = 0; i < expected.Length; i++) {
					expected[i] = 0xFF;
				}
				Action<string, int> put = (text, at) => { for (int j = 0; j < text.Length; j++) expected[at + j] = (byte)text[j]; };
				put("123456", 0);
				put("3331234567", 6);
				put("0", 22);
				put("1234567890123456", 54);
				new byte[] { 29, 2, 1, 5, 12, 2, 3, 7 }.CopyTo(expected, 70);
				// Compared as hex strings so a mismatch shows which byte differs.
				Assert.Equal(BitConverter.ToString(expected), BitConverter.ToString(device.Memory, 6));

				// Different values overwrite every field first, so only a real read can bring back
				// the programmed form, 29 Feb included.
				Fill(w, "000000", new[] { "9", "9", "9", "9" }, null, false, 1, 0, 1, 1, 0);
				w.Click("BtnLoad");
				w.Message("LETTURA DATI");
				Assert.Equal(programmed, Form(w));
			}
		}

		[Fact]
		public void SearchWithNoAnswerFindsNoDevice()
		{
			// The port exists but nothing answers on its far end.
			using (Device device = new Device(answers: false))
			using (Window w = new Window()) {
				w.Click("BtnSearch");
				Assert.StartsWith("Nessun dispositivo Picolink rilevato!", w.Message("ERRORE"));
				Assert.False(DeviceEnabled(w));
			}
		}

		[Fact]
		public void ReadAndProgramFailWhenTheDeviceStopsAnsweringOrIsUnplugged()
		{
			using (Device device = new Device())
			using (Window w = new Window()) {
				Search(w);
				// Stop ends the answering process while the port stays, so Leggi and Programma
				// each fail on their own error.
				device.Stop();
				w.Click("BtnLoad");
				Assert.StartsWith("Errore di lettura dei parametri", w.Message("ERRORE"));
				w.Click("BtnProgram");
				Assert.StartsWith("Errore durante la programmazione dei parametri", w.Message("ERRORE"));

				// unplugged while Programma waits for an answer, then plugged in again
				w.Click("BtnProgram");
				// The pause lets Programma send and start waiting before Dispose removes the port
				// under it.
				Thread.Sleep(2500);
				device.Dispose();
				Assert.StartsWith("Errore durante la programmazione dei parametri", w.Message("ERRORE"));
				// A new Device on the same path, found by Cerca, shows that the failed job
				// released the port.
				using (new Device()) {
					Search(w);
				}
			}
		}

		[Fact]
		public void ProgramFailsWhenABlockIsRefusedThoughTheEndIsAcknowledged()
		{
			using (Device device = new Device(answers: false))
			using (Window w = new Window()) {
				// the second block of parameters (address 12) is refused
				device.Play((record, memory) => (record[4] == 0x01 && record[3] == 12) ? "?\r\n" : null);
				Search(w);
				w.Click("BtnProgram");
				Assert.StartsWith("Errore durante la programmazione dei parametri", w.Message("ERRORE"));
			}
		}

		[Fact]
		public void AnswersThatAreNotHexFailSearchAndReadAndLeaveThePortFree()
		{
			using (Device device = new Device(answers: false))
			using (Window w = new Window()) {
				// identify (0x06) or read (0x04), while garbled names it, is answered with no hex digits
				byte garbled = 0x06;
				// The lambda reads garbled on each record, so setting it between clicks changes
				// the device's behaviour mid-test; 0 matches no record type and leaves all answers
				// normal.
				device.Play((record, memory) => (record[4] != garbled) ? null : (garbled == 0x06) ? "ZZZZZZ\r\n" : new string('Z', 24) + "\r\n");
				w.Click("BtnSearch");
				Assert.StartsWith("Nessun dispositivo Picolink rilevato!", w.Message("ERRORE"));
				garbled = 0;
				// Cerca succeeding after each failure shows that the port was freed.
				Search(w);
				garbled = 0x04;
				w.Click("BtnLoad");
				Assert.StartsWith("Errore di lettura dei parametri", w.Message("ERRORE"));
				garbled = 0;
				Search(w);
			}
		}

		[Fact]
		public void ReadTakesAZeroExpiryDateAsUnset()
		{
			using (Device device = new Device(answers: false))
			using (Window w = new Window()) {
				// Runs before every answer, so each read of addresses 76 and 77 returns a zero
				// expiry day and month.
				device.Play((record, memory) => { memory[76] = 0; memory[77] = 0; return null; });
				Search(w);
				Assert.False(w.Read(() => w.Get<DateTimePicker>("Dtp_ScadenzaSim").Checked));
			}
		}

		[Fact]
		public void UnpluggingClearsTheDevice()
		{
			using (Device device = new Device())
			using (Window w = new Window()) {
				Search(w);
				device.Unplug();
				// Unplug kills socat and removes the port link; within 6 seconds the window must
				// disable its controls and clear the device label.
				Window.Until(() => !DeviceEnabled(w) && w.Read(() => w.Get<Label>("Lbl_Device").Text) == "", 6);
			}
		}
	}
}
