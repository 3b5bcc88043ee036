namespace RennoZa.App.Enums
{
	public class pjsip_status_code_translator
	{
		/// <summary>
		/// The engine reports the SIP status as its plain number, which is the pjsip_status_code
		/// value itself; codes the enum does not name keep their number.
		/// </summary>
		public static pjsip_status_code translate(int value)
		{
			return (pjsip_status_code)value;
		}
	}
}
