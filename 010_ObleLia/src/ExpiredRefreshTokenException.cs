/*
 * Signals that no valid access token could be had for a request.
 */
using System;

namespace ObleLia
{
    public class ExpiredRefreshTokenException : Exception
    {
    }
}
