/*
 * Declares one asynchronous check that returns whether the current token is valid.
 */
namespace MelsaNix.DataService.Interfaces;

public interface ITokenManager
{
    Task<bool> IsCurrentValidToken();
}
