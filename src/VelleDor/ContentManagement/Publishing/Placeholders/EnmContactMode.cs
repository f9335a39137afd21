/*
 * Names three contact modes, numbered one to three.
 */
namespace VelleDor.ContentManagement.Publishing.Placeholders
{
    /// <summary>
    /// The default value is 0, which matches none of these modes.
    /// </summary>
    public enum EnmContactMode
    {
        production = 1,
        debug = 2,
        debugXML = 3,
    }
}
