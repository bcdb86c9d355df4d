using System.Threading.Tasks;
using QuaraRia.Common.Constants;

namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// Opens a voice assistant's app (or its store page) to link the account.
    /// </summary>
    public interface IOpenAppHelper
    {
        /// <summary>
        /// The account type picks which assistant's app or store page opens.
        /// </summary>
        Task Launch(ELinkAccountType linkAccountType);
    }
}
