/*
 * Maps an integer media type code to pjmedia_type by checking each e_pjmedia_type accessor value
 * in turn.
 */
using RennoZa.App.DataTypes;
namespace RennoZa.App.Enums
{
	public class pjmedia_type_translator
	{
		public static pjmedia_type translate(int value)
		{
			if (value == e_pjmedia_type.PJMEDIA_TYPE_NONE())
			{
				return pjmedia_type.PJMEDIA_TYPE_NONE;
			}
			if (value == e_pjmedia_type.PJMEDIA_TYPE_AUDIO())
			{
				return pjmedia_type.PJMEDIA_TYPE_AUDIO;
			}
			if (value == e_pjmedia_type.PJMEDIA_TYPE_VIDEO())
			{
				return pjmedia_type.PJMEDIA_TYPE_VIDEO;
			}
			if (value == e_pjmedia_type.PJMEDIA_TYPE_APPLICATION())
			{
				return pjmedia_type.PJMEDIA_TYPE_APPLICATION;
			}
			// Unknown codes are reported as PJMEDIA_TYPE_NONE.
			return pjmedia_type.PJMEDIA_TYPE_NONE;
		}
	}
}
