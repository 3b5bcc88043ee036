namespace SipEngine
{
   /// <summary>
   /// CodecOnePar class describes a parameter of video codec in format description.
   /// </summary>
   public class CodecOnePar
   {
      /// <summary>
      /// Parameter name which needs to be setup inside codec.
      /// </summary>
      public string ParName;
      /// <summary>
      /// Value as string.
      /// </summary>
      public string ParValue;
      /// <summary>
      /// Constructor for temporary CodecOnePar instance - wheh updating data in list.
      /// </summary>
      /// <param name="newPar">New parameters to copy from.</param>
      public CodecOnePar(CodecOnePar newPar)
      {
         // Copies both strings into a new instance, so reassigning the copy's fields leaves newPar
         // unchanged. newPar must not be null.
         ParName = newPar.ParName;
         ParValue = newPar.ParValue;
      }
      /// <summary>
      /// Constructor for description purposes.
      /// </summary>
      /// <param name="newParName">Parameter name.</param>
      /// <param name="newParValue">Parameter value as a string. </param>
      public CodecOnePar(string newParName, string newParValue)
      {
         ParName = newParName;
         ParValue = newParValue;
      }

      /// <summary>
      /// Leaves both name and value null.
      /// </summary>
      public CodecOnePar()
      {

      }
   }
}
