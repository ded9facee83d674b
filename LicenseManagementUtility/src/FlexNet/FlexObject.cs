using System;

namespace FlexNet
{
    /// <summary>
    /// Base of the wrappers of native objects: keeps the native handle, the library it was made
    /// from and the native delete routine, which runs on Dispose. Objects owned by another native
    /// object pass no delete routine.
    /// </summary>
    public abstract class FlexObject : IDisposable
    {
        protected internal IntPtr Handle;

        private readonly Action<IntPtr> delete;

        protected FlexObject(CommonLibrary appLibrary, Action<IntPtr> delete)
        {
            AppLibrary = appLibrary;
            this.delete = delete;
        }

        public CommonLibrary AppLibrary { get; }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero && delete != null)
            {
                delete(Handle);
            }
            Handle = IntPtr.Zero;
        }
    }
}
