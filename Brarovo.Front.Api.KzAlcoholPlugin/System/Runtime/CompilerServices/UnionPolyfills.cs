using System.ComponentModel;

namespace System.Runtime.CompilerServices;

[EditorBrowsable(EditorBrowsableState.Never)]
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
[System.CodeDom.Compiler.GeneratedCode("Meziantou.Polyfill", "")]
internal sealed class IsClosedTypeAttribute : Attribute
{
    private Type[] _derivedTypes = Type.EmptyTypes;

    public IsClosedTypeAttribute() { }

    public Type[] DerivedTypes
    {
        get => _derivedTypes;
        set => _derivedTypes = value ?? Type.EmptyTypes;
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
[System.CodeDom.Compiler.GeneratedCode("Meziantou.Polyfill", "")]
internal sealed class UnionAttribute : Attribute
{
    public UnionAttribute() { }
}

[System.CodeDom.Compiler.GeneratedCode("Meziantou.Polyfill", "")]
internal interface IUnion
{
    object? Value { get; }
}
