using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Emit;
using System.Threading;

internal sealed partial class EncryptedMethodLoader : IDisposable
{
    public static volatile EncryptedMethodLoader SharedInstance = null;
    private static readonly object syncRoot = new object();
    private ReaderWriterLock _lock;
    private Dictionary<int, DynamicInvoker> _methodByID;
    private SourceProvider _loader;
    private ModuleEmitter _cipher;

    public static EncryptedMethodLoader Instance
    {
        get
        {
            if (SharedInstance == null)
            {
                try
                {
                    Monitor.Enter(syncRoot);
                    if (SharedInstance == null)
                    {
                        SharedInstance = new EncryptedMethodLoader();
                        GC.SuppressFinalize(SharedInstance);
                    }
                }
                finally { Monitor.Exit(syncRoot); }
            }
            return SharedInstance;
        }
    }

    private EncryptedMethodLoader()
    {
        _lock = new ReaderWriterLock();
        _loader = new SourceProvider();
        GC.SuppressFinalize(_loader);
        _cipher = new ModuleEmitter();
        _methodByID = new Dictionary<int, DynamicInvoker>();
    }

    ~EncryptedMethodLoader()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public static object InvokeEncrypted(int methodID, object owner, params object[] parameters)
    {
        DynamicInvoker machineCodeMethod = null;
        try
        {
            machineCodeMethod = Instance.GetMachineCodeMethod(methodID);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(string.Format("Failed to load encrypted method {0}: {1}", methodID, ex.Message), ex);
        }

        try { return machineCodeMethod.Invoke(owner, parameters); }
        catch (System.Reflection.TargetInvocationException tie)
        {
            if (tie.InnerException != null) throw tie.InnerException;
            else throw;
        }
    }

    public static Stream OpenStream(string resourceName)
    {
        return ValidResourceStream(resourceName);
    }

    private static Stream ValidResourceStream(string resourceName)
    {
        return null;
    }

    private DynamicInvoker GetMachineCodeMethod(int methodID)
    {
        _lock.AcquireReaderLock(Timeout.Infinite);
        try
        {
            DynamicInvoker ret = null;
            if (_methodByID.TryGetValue(methodID, out ret)) return ret;

            LockCookie lc = _lock.UpgradeToWriterLock(Timeout.Infinite);
            try
            {
                // only one thread at a time
                if (_methodByID.TryGetValue(methodID, out ret)) return ret;
                ret = LoadMethod(methodID);
                return ret;
            }
            finally { _lock.DowngradeFromWriterLock(ref lc); }
        }
        finally { _lock.ReleaseReaderLock(); }
    }

    private DynamicInvoker LoadMethod(int methodID)
    {
        ExtendedItem provider = _loader.GetDecoderProvider(methodID);
        try
        {
            MethodBuilderHelper descriptor = new MethodBuilderHelper(_cipher.DecryptPublicKey, provider);

            System.Reflection.Emit.DynamicMethod dyn = descriptor.CreateDynamicMethod();
            Type rType = _cipher.CreateIsolatedMethodType(provider.MethodID, descriptor.NativeCode, descriptor.Code);
            DynamicInvoker ret = new DynamicInvoker(dyn, rType, provider.IsDynamicOnly);
            if (provider.IsCacheable) _methodByID[methodID] = ret;
            return ret;
        }
        catch (Exception ex)
        {
            string s = string.Format("Error dynamic method {0}: {1}", methodID, ex.ToString());
            throw new InvalidOperationException(s, ex);
        }
    }
}

internal sealed class DynamicInvoker
{
    System.Reflection.Emit.DynamicMethod _method;
    Type _type;
    Delegate _dlg;

    public DynamicInvoker(System.Reflection.Emit.DynamicMethod method, Type type, bool isStatic)
    {
        _method = method;
        _type = type;
        if (isStatic) _dlg = _method.CreateDelegate(type);
    }

    public object Invoke(object owner, object[] args)
    {
        if (_dlg != null) return _dlg.DynamicInvoke(args);
        Delegate dlg = _method.CreateDelegate(_type, owner);
        return dlg.DynamicInvoke(args);
    }
}
