using System;

namespace AsteriskCallManager
{
    internal sealed partial class UnmanagedPointer : IDisposable
    {
        private IntPtr m_ptr;
        private readonly AllocMethod m_meth;
        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }
        ~UnmanagedPointer()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Returns the raw handle without transferring ownership, so this wrapper must stay alive
        /// while the handle is in use, since its finalizer runs Dispose(false).
        /// </summary>
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }
    }
}
