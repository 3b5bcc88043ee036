/*
 * Maps an integer SIP invite session state to pjsip_inv_state. It tests the value against each
 * e_pjsip_inv_state accessor, from CALLING through DISCONNECTED, and returns the first match.
 */
using RennoZa.App.DataTypes;
namespace RennoZa.App.Enums
{
	public class pjsip_inv_state_translator
	{
		public static pjsip_inv_state translate(int value)
		{
			if (value == e_pjsip_inv_state.PJSIP_INV_STATE_CALLING())
			{
				return pjsip_inv_state.PJSIP_INV_STATE_CALLING;
			}
			if (value == e_pjsip_inv_state.PJSIP_INV_STATE_INCOMING())
			{
				return pjsip_inv_state.PJSIP_INV_STATE_INCOMING;
			}
			if (value == e_pjsip_inv_state.PJSIP_INV_STATE_EARLY())
			{
				return pjsip_inv_state.PJSIP_INV_STATE_EARLY;
			}
			if (value == e_pjsip_inv_state.PJSIP_INV_STATE_CONNECTING())
			{
				return pjsip_inv_state.PJSIP_INV_STATE_CONNECTING;
			}
			if (value == e_pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED())
			{
				return pjsip_inv_state.PJSIP_INV_STATE_CONFIRMED;
			}
			if (value == e_pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED())
			{
				return pjsip_inv_state.PJSIP_INV_STATE_DISCONNECTED;
			}
			// There is no check for the NULL code itself; it and every unmatched value end here as
			// PJSIP_INV_STATE_NULL.
			return pjsip_inv_state.PJSIP_INV_STATE_NULL;
		}
	}
}
