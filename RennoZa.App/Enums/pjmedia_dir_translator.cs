/*
 * Maps an integer media direction code to the pjmedia_dir enum. It compares the code with each
 * value returned by the e_pjmedia_dir accessor methods, in order, and the first match wins.
 */
using RennoZa.App.DataTypes;
namespace RennoZa.App.Enums
{
	public class pjmedia_dir_translator
	{
		public static pjmedia_dir translate(int value)
		{
			if (value == e_pjmedia_dir.PJMEDIA_DIR_NONE())
			{
				return pjmedia_dir.PJMEDIA_DIR_NONE;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_ENCODING())
			{
				return pjmedia_dir.PJMEDIA_DIR_ENCODING;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_CAPTURE())
			{
				return pjmedia_dir.PJMEDIA_DIR_CAPTURE;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_DECODING())
			{
				return pjmedia_dir.PJMEDIA_DIR_DECODING;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_PLAYBACK())
			{
				return pjmedia_dir.PJMEDIA_DIR_PLAYBACK;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_RENDER())
			{
				return pjmedia_dir.PJMEDIA_DIR_RENDER;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING())
			{
				return pjmedia_dir.PJMEDIA_DIR_ENCODING_DECODING;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_CAPTURE_PLAYBACK())
			{
				return pjmedia_dir.PJMEDIA_DIR_CAPTURE_PLAYBACK;
			}
			if (value == e_pjmedia_dir.PJMEDIA_DIR_CAPTURE_RENDER())
			{
				return pjmedia_dir.PJMEDIA_DIR_CAPTURE_RENDER;
			}
			// Any unrecognized value falls back to PJMEDIA_DIR_NONE, the same result as a real
			// NONE code, so callers cannot tell the two apart.
			return pjmedia_dir.PJMEDIA_DIR_NONE;
		}
	}
}
