using Xunit;

namespace QuaraRia.Tests.Phone
{
    /// <summary>
    /// The screen tests share the server's ports and the phone's certificate: they run one at a time.
    /// </summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }
}
