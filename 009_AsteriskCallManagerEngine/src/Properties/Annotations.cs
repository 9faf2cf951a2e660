using System;

namespace AsteriskCallManagerEngine.Properties
{
  /// <summary>
  /// Indicates that the value of the marked element could never be <c>null</c>
  /// <example><code>
  /// [NotNull] public object Foo() {
  ///   return null;  // Warning: Possible 'null' assignment
  /// } 
  /// </code></example>
  /// </summary>
  [AttributeUsage(
    AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class |
    AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field |
    AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Method |
    AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate |
    AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface)]
  sealed class NotNullAttribute : Attribute { }

  /// <summary>
  /// Indicates that the method is contained in a type that implements
  /// System.ComponentModel.INotifyPropertyChanged interface and this method
  /// is used to notify that some property value changed
  /// <example><code>
  /// <![CDATA[
  ///   public class Foo : INotifyPropertyChanged {
  ///     public event PropertyChangedEventHandler PropertyChanged;
  ///     [NotifyPropertyChangedInvocator]
  ///     protected void NotifyChanged(string propertyName) { ... }
  ///     private string _name;
  ///     public string Name {
  ///       get { return _name; }
  ///       set { _name = value; NotifyChanged("LastName"); /* Warning */ }
  ///     }
  ///   }
  /// ]]>
  /// </code>
  /// Examples of generated notifications:
  /// <list>
  /// <item><c>NotifyChanged("Property")</c></item>
  /// <item><c>NotifyChanged(() =&gt; Property)</c></item>
  /// <item><c>NotifyChanged((VM x) => x.Property)</c></item>
  /// <item><c>SetProperty(ref myField, value, "Property")</c></item>
  /// </list>
  /// </example>
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
    public string ParameterName { get; private set; }
  }

  /// <summary>
  /// AllowMultiple lets one method carry several contracts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContractAnnotationAttribute : Attribute
  {
    public String Contract { get; private set; }
    public bool ForceFullStates { get; private set; }
  }

  /// <summary>
  /// Indicates that marked element should be localized or not
  /// <example><code>
  /// [LocalizationRequiredAttribute(true)]
  /// public class Foo {
  ///   private string str = "my string"; // Warning: Localizable string
  /// }
  /// </code></example>
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    /// <summary>
    /// Initializes new instance of LocalizationRequiredAttribute
    /// </summary>
    /// <param name="required"><c>true</c> if the element should be localized</param>
    public LocalizationRequiredAttribute(bool required)
    {
      // true asks for the element to be localized; false marks it as not needing it.
      Required = required;
    }

    /// <summary>
    /// <c>true</c> if the element should be localized; otherwise, <c>false</c>
    /// </summary>
    public bool Required { get; private set; }
  }

  /// <summary>
  /// When applied to an attribute type, indicates that the attribute
  /// may only be used on types derived from the given base type.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true), 
  BaseTypeRequired(typeof(Attribute))] 
  public sealed class BaseTypeRequiredAttribute : Attribute 
  {
    /// <summary>
    /// Initializes the new instance of the <see cref="BaseTypeRequiredAttribute"/> class.
    /// </summary>
    /// <param name="baseType">Type of the required base.</param>
    public BaseTypeRequiredAttribute([NotNull] Type baseType)
    {
      // baseType is marked NotNull. BaseTypeRequired(typeof(Attribute)) on this attribute's own
      // declaration limits it to attribute types.
      BaseType = baseType;
    }
    /// <summary>
    /// Gets the type of the required base.
    /// </summary>
    /// <value>The type of the required base.</value>
    [NotNull]
    public Type BaseType { get; private set; }
  }

  /// <summary>
  /// Indicates that the marked symbol is used implicitly 
  /// (e.g. via reflection, in external library), so this symbol
  /// will not be marked as unused (as well as by other usage inspections)
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  public sealed class UsedImplicitlyAttribute : Attribute
  {
    /// <summary>
    /// Gets value indicating what is meant to be used
    /// <see cref="ImplicitUseKindFlags"/>
    /// </summary>
    public ImplicitUseKindFlags UseKindFlags { get; private set; }

    /// <summary>
    /// Gets value indicating what is meant to be used
    /// <see cref="ImplicitUseTargetFlags"/>
    /// </summary>
    public ImplicitUseTargetFlags TargetFlags { get; private set; }
  }

  /// <summary>
  /// Should be used on attributes and causes ReSharper
  /// to not mark symbols marked with such attributes
  /// as unused (as well as by other usage inspections)
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.GenericParameter)]
  public sealed class MeansImplicitUseAttribute : Attribute
  {
    /// <summary>
    /// UsedImplicitly keeps these members from being reported as unused, even though nothing here
    /// reads them.
    /// </summary>
    [UsedImplicitly]
    public ImplicitUseKindFlags UseKindFlags { get; private set; }

    [UsedImplicitly]
    public ImplicitUseTargetFlags TargetFlags { get; set; }
  }

  /// <summary>
  /// Flags enum: values are bits and may be combined with |.
  /// </summary>
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default is Access | Assign | InstantiatedWithFixedConstructorSignature = 1 + 2 + 4 = 7. It
    /// excludes InstantiatedNoFixedConstructorSignature (8).
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>
    /// Each plain member is a distinct power of two, so a new one must use 16 to stay separable.
    /// </summary>
    InstantiatedNoFixedConstructorSignature = 8,
  }

  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Default equals Itself, 1: it covers only the marked symbol, not its members.
    /// </summary>
    Default = Itself,
    Itself = 1,
    Members = 2,
    /// <summary>
    /// WithMembers is 1 | 2 = 3 and covers both the symbol and its members.
    /// </summary>
    WithMembers = Itself | Members
  }

  /// <summary>
  /// MeansImplicitUse with WithMembers: symbols marked PublicAPI, and their members, are treated as
  /// used.
  /// </summary>
  [MeansImplicitUse(TargetFlags = ImplicitUseTargetFlags.WithMembers)]
  public sealed class PublicAPIAttribute : Attribute
  {
    public string Comment { get; private set; }
  }

  /// <summary>
  /// Indicates that the return value of method invocation must be used
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class MustUseReturnValueAttribute : Attribute
  {
    public string Justification { get; private set; }
  }

  /// <summary>
  /// Marks a string parameter that holds a path.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class PathReferenceAttribute : Attribute
  {
    /// <summary>
    /// The parameterless form leaves BasePath null.
    /// </summary>
    public PathReferenceAttribute() { }
    /// <summary>
    /// basePath is marked NotNull and is itself a path reference.
    /// </summary>
    public PathReferenceAttribute([NotNull, PathReference] string basePath)
    {
      BasePath = basePath;
    }

    public string BasePath { get; private set; }
  }

  /// <summary>
  /// AllowMultiple lets one method or parameter carry several macros.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
  public sealed class MacroAttribute : Attribute
  {
    public string Expression { get; set; }
    public int Editable { get; set; }

    /// <summary>
    /// Gets or sets the target format string (e.g. <example><code>"{File.TargetPath}"</code></example>).
    /// </summary>
    /// <value>The target format string.</value>
    public string Target { get; set; }
  }

  // ASP.NET MVC attributes

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
  {
    /// <summary>
    /// format is stored as given. AllowMultiple lets an assembly declare several formats.
    /// </summary>
    public AspMvcAreaMasterLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
  {
    public AspMvcAreaPartialViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
  {
    public AspMvcAreaViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcMasterLocationFormatAttribute : Attribute
  {
    public AspMvcMasterLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
  {
    public AspMvcPartialViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class AspMvcViewLocationFormatAttribute : Attribute
  {
    public AspMvcViewLocationFormatAttribute(string format)
    {
      Format = format;
    }

    public string Format { get; private set; }
  }

  /// <summary>
  /// ASP.NET MVC attribute. Allows passing anonymous type property names
  /// to methods accepting objects (otherwise it will be flagged as an error)
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcActionAttribute : Attribute
  {
    public string AnonymousProperty { get; private set; }
  }

  /// <summary>
  /// ASP.NET MVC attribute. Allows passing anonymous type property names
  /// to methods accepting objects (otherwise it will be flagged as an error)
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcAreaAttribute : Attribute
  {
    public string AnonymousProperty { get; private set; }
  }

  /// <summary>
  /// ASP.NET MVC attribute. Allows passing anonymous type property names
  /// to methods accepting objects (otherwise it will be flagged as an error)
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcControllerAttribute : Attribute
  {
    public string AnonymousProperty { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
  public sealed class HtmlElementAttributesAttribute : Attribute
  {
    public HtmlElementAttributesAttribute() { }

    /// <summary>
    /// name is stored as given; the parameterless constructor leaves Name null.
    /// </summary>
    public HtmlElementAttributesAttribute(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
  public sealed class HtmlAttributeValueAttribute : Attribute
  {
    /// <summary>
    /// name is marked NotNull, matching the NotNull on Name.
    /// </summary>
    public HtmlAttributeValueAttribute([NotNull] string name)
    {
      Name = name;
    }

    [NotNull]
    public string Name { get; private set; }
  }

  /// <summary>
  /// Indicates how method invocation affects content of the collection
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
  public sealed class CollectionAccessAttribute : Attribute
  {
    public CollectionAccessType CollectionAccessType { get; private set; }
  }

  /// <summary>
  /// Flags enum describing how a member touches a collection's content.
  /// </summary>
  [Flags]
  public enum CollectionAccessType
  {
    /// <summary>
    /// None is 0, so HasFlag(None) is true for every value; test it with == instead.
    /// </summary>
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    /// <summary>
    /// UpdatedContent is 2 | 4 = 6, so it also carries the ModifyExistingContent bit, and
    /// HasFlag(ModifyExistingContent) is true for it.
    /// </summary>
    UpdatedContent = ModifyExistingContent | 4
  }

  /// <summary>
  /// Indicates the condition parameter of an assertion method,
  /// e.g., a method that throws an exception if some condition is not met.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AssertionConditionAttribute : Attribute
  {
    public AssertionConditionType ConditionType { get; private set; }
  }

  /// <summary>
  /// Not a flags enum: each value is one condition. The numbers are explicit, 0 to 3, so reordering
  /// the members does not change them.
  /// </summary>
  public enum AssertionConditionType
  {
    IS_TRUE = 0,
    IS_FALSE = 1,
    IS_NULL = 2,
    IS_NOT_NULL = 3,
  }

  /// <summary>
  /// AllowMultiple lets one control class declare several child tag types.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspChildControlTypeAttribute : Attribute
  {
    public string TagName { get; private set; }

    public Type ControlType { get; private set; }
  }

  /// <summary>
  /// AllowMultiple lets one class list several required attributes.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : Attribute
  {
    public string Attribute { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : Attribute
  {
    public bool CreateConstructorReferences { get; private set; }
  }

  /// <summary>
  /// Assembly-level and repeatable, with one entry per namespace to import.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : Attribute
  {
    public string Name { get; private set; }
  }

  /// <summary>
  /// Assembly-level and repeatable, with one entry per injected field.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : Attribute
  {
    public string Type { get; private set; }

    public string FieldName { get; private set; }
  }

  /// <summary>
  /// Marks a member whose parameter named by FormatParameterName is a format string.
  /// </summary>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    public string FormatParameterName { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
  public sealed class ValueProviderAttribute : Attribute
  {
    [NotNull]
    public string Name { get; private set; }
  }
}
