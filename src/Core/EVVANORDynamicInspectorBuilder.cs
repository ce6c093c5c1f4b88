/*
 * Creates at run time a concrete type derived from the abstract storage inspector, so that
 * instances of it can be made. The type lives in a dynamic assembly that can run but not be saved.
 * Its only constructor forwards every argument to the base constructor.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using EVVANOR.StorageMOD.UI;
using Mafi;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Serialization;
using Mafi.Unity.Entities.Static;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace EVVANOR.StorageMOD.Core
{
    public static class EVVANORDynamicInspectorBuilder
    {
        /// <summary>
        /// Builds, at run time, a public concrete subclass of the abstract EVVANORStorageInspector.
        /// Its public constructor takes the base constructor's eight arguments and hands them on.
        /// </summary>
        public static Type FGCreateInspectorSubclass()
        {
            // Takes the first non-public instance constructor found and copies its parameter types
            // into the new constructor's signature.
            var baseCtor = typeof(EVVANORStorageInspector).GetConstructors(
                BindingFlags.Instance | BindingFlags.NonPublic)[0];
            var parameterTypes = Array.ConvertAll(baseCtor.GetParameters(), p => p.ParameterType);

            var assemblyName = new AssemblyName("EVVANOR.StorageMOD.Inspectors");
            var typeBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run)
                .DefineDynamicModule(assemblyName.Name)
                .DefineType("EVVANOR.StorageMOD.UI.EVVANORStorageInspectorImpl",
                    TypeAttributes.Public | TypeAttributes.Sealed, typeof(EVVANORStorageInspector));

            var il = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard,
                parameterTypes).GetILGenerator();
            // Argument 0 is this, so the loop runs to Length inclusive. With eight parameters it
            // pushes arguments 0 through 8 before calling the base constructor.
            for (short i = 0; i <= parameterTypes.Length; i++)
            {
                il.Emit(OpCodes.Ldarg, i);
            }
            il.Emit(OpCodes.Call, baseCtor);
            il.Emit(OpCodes.Ret);

            return typeBuilder.CreateType();
        }
    }
}
