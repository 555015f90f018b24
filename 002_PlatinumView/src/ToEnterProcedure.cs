/*
 * Plain data record of five public fields with no logic; feetToHead starts false.
 */
namespace PlatinumView
{
  public class ToEnterProcedure
  {
    public string englishName;
    public string bodyPart;
    public ImagerExamID stitchingContext;
    public bool feetToHead;
    public Protocols associatedProtocols;
  }
}
