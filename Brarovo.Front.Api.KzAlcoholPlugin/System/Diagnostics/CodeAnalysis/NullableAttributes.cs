/*
 * Declares internal copies of two nullable-analysis attributes in the
 * System.Diagnostics.CodeAnalysis namespace, so the compiler's null-state analysis can read these
 * annotations within this assembly.
 */
namespace System.Diagnostics.CodeAnalysis
{
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
  internal sealed class NotNullAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
  internal sealed class NotNullIfNotNullAttribute : Attribute
  {
    /// <summary>
    /// parameterName names the parameter whose non-null argument makes the annotated target
    /// non-null.
    /// </summary>
    public NotNullIfNotNullAttribute(string parameterName)
    {
      ParameterName = parameterName;
    }

    public string ParameterName { get; }
  }
}
