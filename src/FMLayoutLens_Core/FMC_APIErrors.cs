/*
 * Declares exception types for API outcomes, each with only a constructor. Four carry meaning only
 * by their type, while APIError_Message passes a caller-supplied text to the base Exception
 * message.
 */
using System;

namespace FMLayoutLens_Core
{
    class APIError_MissingPage : Exception
    {
        public APIError_MissingPage()
        {
        }
    }

    class APIError_NoAvailableActivations : Exception
    {
        public APIError_NoAvailableActivations()
        {
        }
    }

    class APIError_ExpiredLicense : Exception
    {
        public APIError_ExpiredLicense()
        {
        }
    }

    class APIError_InvalidLicense : Exception
    {
        public APIError_InvalidLicense()
        {
        }
    }

    class APIError_Message : Exception
    {
        public APIError_Message(string message) : base(message)
        {
        }
    }
}
