/*
 * Account decorator contract: child decorators, string properties, and filling a caller's
 * attribute dictionary for a LobUserId.
 */
using System.Collections.Generic;

namespace Microsoft.MSIT.Ratings.Store
{
    public interface IDecorateAccount
    {
        IList<IDecorateAccount> Decorators { get; }
        IDictionary<string, string> Properties { get; }
        void AddUserAttributes(IDictionary<string, string> attributeBag, string lobUserId);
    }
}
