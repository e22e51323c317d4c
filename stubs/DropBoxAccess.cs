// Stand-in for DropBoxAccess, the client of the account-status (licence) service.
// That service can't be reached from here, so this stand-in always refuses: the connection
// fails, and nothing ever sets the account's status.
using System;
using System.Threading.Tasks;

namespace DropBoxAccess
{
    public class DropBoxAccess
    {
        public DropBoxAccess(string shortCode)
        {
        }

        public string FileName { get; private set; }

        public Task ConnectToDropBoxService()
        {
            return Task.FromException(new InvalidOperationException("The account-status service can't be reached"));
        }
    }

    public class Config
    {
        public string accountStatus;

        public Config(string fileName)
        {
        }

        public Config GetConfig()
        {
            return this;
        }
    }
}
