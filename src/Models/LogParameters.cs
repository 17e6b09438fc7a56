/*
 * Log query parameters; it inherits everything from QueryStringParameters and adds nothing.
 */
using MelsaNix.Helper;

namespace MelsaNix.Models
   
{
    public class LogParameters : QueryStringParameters
    {

    }
}
