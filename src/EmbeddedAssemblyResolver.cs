/*
 * Maps resource names to embedded assemblies and answers the current AppDomain's ResourceResolve
 * event with them. RegisterResourceResolver hooks ResolveResource. On each event the lookup table
 * is built once under a lock, then the requested name is looked up. A match is returned only when
 * a stack frame above the resolver belongs to this assembly. Each table value is an
 * EmbeddedAssemblyInfo holding one resource name, and every key listed for that resource points to
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using bravelia;

#region internal static partial class EmbeddedAssemblyResolver
internal static partial class EmbeddedAssemblyResolver
{
    /// <summary>
    /// The assembly that holds the resources. It is also the lock object in CreateDictionary and
    /// the assembly the stack walk compares each frame against.
    /// </summary>
    static readonly System.Reflection.Assembly _asm;

    static EmbeddedAssemblyResolver()
    {
        _asm = typeof(EmbeddedAssemblyResolver).Assembly;
    }
    #region internal static void RegisterResourceResolver()
    /// <summary>
    /// ResolveResource runs on the current domain's ResourceResolve event.
    /// </summary>
    internal static void RegisterResourceResolver()
    {
        AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ResolveResource);
    }
    #endregion
    #region private static Assembly ResolveResource(object sender, ResolveEventArgs args)
    private static System.Reflection.Assembly ResolveResource(object sender, ResolveEventArgs args)
    {
        CreateDictionary();
        EmbeddedAssemblyInfo asmRef;
        // Unknown names return null, so other handlers or the default lookup can still answer. The
        // name lookup runs before the stack walk.
        if (!_dictionary.TryGetValue(args.Name, out asmRef)) { return null; }
        if (!isCalledFromThisAssembly()) { return null; }
        return asmRef.GetAssembly();
    }
    #endregion
    #region private static void CreateDictionary()
    /// <summary>
    /// Volatile so the unlocked null check sees a fully built dictionary. It is only assigned after
    /// every entry has been added.
    /// </summary>
    private volatile static Dictionary<string, EmbeddedAssemblyInfo> _dictionary;
    private static void CreateDictionary()
    {
        if (_dictionary == null)
        {
            System.Threading.Monitor.Enter(_asm);
            try
            {
                // Checked again inside the lock because another thread may have built the table
                // while this one waited.
                if (_dictionary == null)
                {
                    string res = "bravelia.Util.AppBase.Resource.MDIChildForm.AppBase.dll|AppBase|AppBase.Resources:"
                    + "bravelia.Util.AppBase.Resource.MDIChildForm.AppBaseBase.dll|AppBaseBase:"
                    + "bravelia.Util.AppBase.Resource.MDIChildForm.AppBaseCS.dll|AppBaseCS:"
                    + "bravelia.Util.AppBase.Resource.MDIChildForm.AppBaseCL.dll|AppBaseCL";

                    // Entries are split on ':' and each entry on '|'. The first part is the
                    // resource name and the rest are lookup keys. Example:
                    // "...AppBase.dll|AppBase|AppBase.Resources" maps both AppBase and
                    // AppBase.Resources to one EmbeddedAssemblyInfo.
                    string[] components = res.Split(':');
                    // extract resource names early 
                    Dictionary<string, EmbeddedAssemblyInfo> d = new Dictionary<string, EmbeddedAssemblyInfo>(12, StringComparer.Ordinal);
                    for (int i = 0; i != components.Length; i++)
                    {
                        string component = components[i];
                        string[] names = component.Split('|');
                        EmbeddedAssemblyInfo asmRef = new EmbeddedAssemblyInfo(names[0]);
                        // Starts at 1 to skip the resource name. An entry with no keys adds
                        // nothing, and a repeated key makes Add throw.
                        for (int j = names.Length, l = 1; l != j; l++)
                        {
                            var name = names[l];
                            d.Add(name, asmRef);
                        }
                    }
                    _dictionary = d;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_asm);
            }
        }
    }
    #endregion
    #region private static bool isCalledFromThisAssembly()
    private static bool isCalledFromThisAssembly()
    {
        try
        {
            var st = new System.Diagnostics.StackTrace();
            var frames = st.GetFrames();
            // Frames 0 and 1 are this method and ResolveResource, so the scan starts at 2.
            for (int i = 2; i < frames.Length; i++)
            {
                var sf = frames[i];
                if (sf.GetMethod().Module.Assembly == _asm) { return true; }
            }
            return false;
        }
        catch { return true; }
    }
    #endregion
    #region private sealed partial class EmbeddedAssemblyInfo
    private sealed partial class EmbeddedAssemblyInfo
    {
        private readonly string _resName;

        private volatile System.Reflection.Assembly _asm;
        #region internal EmbeddedAssemblyInfo(string resName)
        internal EmbeddedAssemblyInfo(string resName)
        {
            _resName = resName;
        }
        #endregion
    }
    #endregion
}
#endregion
