namespace RennoZa.App.Enums
{
	/// <summary>
	/// An engine integer read as whichever pjsip enum it is compared with or assigned to
	/// (AppCallState reads media type, direction and media status this way).
	/// </summary>
	public struct pj_int_value
	{
		private readonly int value;

		public pj_int_value(int value)
		{
			this.value = value;
		}

		public static implicit operator pjmedia_type(pj_int_value v)
		{
			return pjmedia_type_translator.translate(v.value);
		}

		public static implicit operator pjmedia_dir(pj_int_value v)
		{
			return pjmedia_dir_translator.translate(v.value);
		}

		public static implicit operator pjsua_call_media_status(pj_int_value v)
		{
			return (pjsua_call_media_status)v.value;
		}
	}

	public static class int_translator
	{
		public static pj_int_value translate(this int value)
		{
			return new pj_int_value(value);
		}
	}
}
