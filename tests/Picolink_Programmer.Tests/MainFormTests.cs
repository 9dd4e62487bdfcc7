/*
 * Checks the main window with no device attached: its initial disabled state, the key filter on
 * the number and code boxes, padding of a short security code, the way the credit-control boxes
 * enable their fields, and the help and exit buttons. Protected handlers run by reflection on the
 * UI thread through Window.Do.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Picolink_Programmer.Tests
{
	public class MainFormTests
	{
		[Fact]
		public void OpensWithNoDevice()
		{
			using (Window w = new Window()) {
				Assert.Equal("Programmatore per Picolink", w.Read(() => w.Form.Text));
				Assert.False(w.Read(() => w.Get<Panel>("MainPanel").Enabled));
				Assert.False(w.Read(() => w.Get<ToolStripButton>("BtnLoad").Enabled));
				Assert.False(w.Read(() => w.Get<ToolStripButton>("BtnProgram").Enabled));
			}
		}

		/// <summary>
		/// Calls Control.OnKeyPress by reflection so that the form's KeyPress handlers see the key
		/// without a real keystroke; Handled true means the key was rejected.
		/// </summary>
		static bool Press(Window w, string box, char key)
		{
			KeyPressEventArgs e = new KeyPressEventArgs(key);
			MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
			w.Do(() => onKeyPress.Invoke(w.Get<TextBox>(box), new object[] { e }));
			return e.Handled;
		}

		[Fact]
		public void NumberAndCodeBoxesTakeDigitsOnly()
		{
			using (Window w = new Window()) {
				foreach (string box in new[] { "Txt_Numero1", "Txt_Numero2", "Txt_Numero3", "Txt_Numero4", "Txt_Codice" }) {
					// Digits and backspace pass, while letters and '+' are rejected; the box name
					// labels any failure.
					Assert.False(Press(w, box, '7'), box);
					Assert.False(Press(w, box, '\b'), box);
					Assert.True(Press(w, box, 'a'), box);
					Assert.True(Press(w, box, '+'), box);
				}
			}
		}

		[Fact]
		public void ShortSecurityCodeWarnsAndIsPaddedWithZeros()
		{
			using (Window w = new Window()) {
				TextBox code = w.Get<TextBox>("Txt_Codice");
				MethodInfo onLostFocus = typeof(Control).GetMethod("OnLostFocus", BindingFlags.NonPublic | BindingFlags.Instance);
				w.Do(() => code.Text = "123");
				w.Do(() => onLostFocus.Invoke(code, new object[] { EventArgs.Empty }));
				// An empty caption matches a box with no title; "123" is padded on the right to
				// "123000".
				Assert.Equal("Il codice di sicurezza deve essere di sei cifre.", w.Message(""));
				Assert.Equal("123000", w.Read(() => code.Text));

				w.Do(() => code.Text = "654321");
				w.Do(() => onLostFocus.Invoke(code, new object[] { EventArgs.Empty }));
				Assert.Equal("654321", w.Read(() => code.Text));
			}
		}

		[Fact]
		public void CreditControlEnablesItsFields()
		{
			using (Window w = new Window()) {
				CheckBox credit = w.Get<CheckBox>("Chk_CreditControl");
				CheckBox auto = w.Get<CheckBox>("Chk_AggiornamentoAuto");
				Func<string> state = () => w.Read(() => String.Join(",", w.Get<NumericUpDown>("Num_SogliaCredito").Enabled,
					w.Get<DateTimePicker>("Dtp_ScadenzaSim").Enabled, auto.Enabled, w.Get<NumericUpDown>("Num_AggiornamentoAuto").Enabled));

				// The panel starts disabled without a device, and a child inside a disabled parent
				// reports Enabled false, so it is enabled first.
				w.Do(() => w.Get<Panel>("MainPanel").Enabled = true);
				w.Do(() => credit.Checked = true);
				// Order is threshold, expiry, auto box, auto count; the count is enabled only
				// while both boxes are checked, and rechecking credit restores it.
				Assert.Equal("True,True,True,False", state());
				w.Do(() => auto.Checked = true);
				Assert.Equal("True,True,True,True", state());
				w.Do(() => credit.Checked = false);
				Assert.Equal("False,False,False,False", state());
				w.Do(() => credit.Checked = true);
				Assert.Equal("True,True,True,True", state());
				w.Do(() => auto.Checked = false);
				Assert.Equal("True,True,True,False", state());
			}
		}

		[Fact]
		public void HelpShowsInstructionsAndExitCloses()
		{
			using (Window w = new Window()) {
				w.Click("Btn_Help");
				Assert.StartsWith("Collegare il dispositivo", w.Message("Istruzioni"));
				w.Click("Btn_Exit");
				// Exit disposes the form, so Dispose then skips its own Close and only joins the
				// UI thread.
				Window.Until(() => w.Form.IsDisposed, 10);
			}
		}
	}
}
