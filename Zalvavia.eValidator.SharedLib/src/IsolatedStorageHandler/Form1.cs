using System.IO.IsolatedStorage;

namespace IsolatedStorageHandler
{
    /// <summary>
    /// Opens the isolated store in which a basic licence records the profiles and binders it used
    /// (Utility.CanLoadBinder, IsBasicVirgin, UpdateIsolatedStorage).
    /// </summary>
    public static class Form1
    {
        public static IsolatedStorageFile Get(bool useMachine)
        {
            return useMachine ? IsolatedStorageFile.GetMachineStoreForAssembly() : IsolatedStorageFile.GetUserStoreForAssembly();
        }
    }
}
