namespace SipEngine
{
   /// <summary>
   /// Sound resources of the engine. wav_id holds the player of each resource sound (-1 = none):
   /// the first wav_count play once, the next wav_in_loop_count loop; hold_ind picks the hold
   /// music among them.
   /// </summary>
   public class PjsuaSoundConfig
   {
      public bool generate_ringtone = true;
      public uint wav_count;
      public uint wav_in_loop_count;
      public int[] wav_id;
      public int hold_ind;
   }
}
