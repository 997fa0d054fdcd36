using CyneZa.Communication.DTO.Responses;
using CyneZa.Exceptions;

namespace CyneZa.Extensions
{
    static class ValvavanResponseExtensions
    {
        /// <summary>
        /// Converts a server error response into a ServerActionException carrying its code and
        /// message. This method always throws.
        /// </summary>
        public static void ThrowException(this ValvavanErrorResponse response)
        {
            throw new ServerActionException(response.ErrorCode, response.ErrorMessage);
        }
    }
}
