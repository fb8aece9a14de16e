// Stand-in for the PlayFab SDK's error type (PlayFabError, PlayFabErrorCode): the codes this
// in-memory service can answer with.
namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown = 1,
        ServiceUnavailable = 1123,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        NotAuthenticated = 1074,
        NameNotAvailable = 1058,
        UsersAlreadyFriends = 1183,
        CloudScriptNotFound = 1216
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public PlayFabError(PlayFabErrorCode error, string message)
        {
            Error = error;
            ErrorMessage = message;
        }

        public string GenerateErrorReport()
        {
            return Error + ": " + ErrorMessage;
        }

        public override string ToString()
        {
            return GenerateErrorReport();
        }
    }
}
