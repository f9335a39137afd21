/*
 * Defines two numbered modes, Production and DebugXML, starting at 1.
 */
namespace VelleDor.ContentManagement.Publishing.Placeholders
{
   public enum EnmMode{
        Production = 1,
	   DebugXML =2
    }
}
