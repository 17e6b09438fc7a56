/*
 * An empty response type whose only member is a parameterless constructor.
 */
namespace MelsaNix.Models
{
    public class TCRResponse
    {
        public TCRResponse() { }   
    }
}
