/*
 * Delegate types used to marshal string, int, bool and no-argument calls to the form, plus the
 * operation event signature.
 */
namespace Picolink_Programmer
{
	public delegate void DelegateStringParameter(string strParam);
	public delegate void DelegateIntParameter(int iParam);
	public delegate void DelegateBoolParameter(bool bParam);
	public delegate void DelegateVoidParameter();
	public delegate void ProgEventHandler(object sender, ProgEventArgs e);
}
