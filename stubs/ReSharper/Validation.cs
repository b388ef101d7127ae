// Stand-in of the ReSharper host: the validation framework of its dialogs. Validators come from the
// ValidationAttributes on a page's control fields; IMPOSSIBLE failures block, NONBLOCKING ones warn.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace JetBrains.ReSharper.CommonControls.Validation
{
  public enum ValidatorSeverity { NONBLOCKING, IMPOSSIBLE }

  public interface IValidator
  {
    bool Validate(FormValidator validator);
    ValidatorSeverity Severity { get; }
    Control Control { get; }
    string Message { get; }
  }

  public interface IValidatorProvider
  {
    IValidator[] Validators { get; }
  }

  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public abstract class ValidationAttribute : Attribute
  {
    protected ValidationAttribute(string message, ValidatorSeverity severity)
    {
      Message = message;
      Severity = severity;
    }

    public string Message { get; }
    public ValidatorSeverity Severity { get; }

    public abstract IValidator BuildValidator(Control control, object host);
  }

  /// <summary>Fails on text that is not a C# identifier.</summary>
  public class TextIsValidNameAttribute : ValidationAttribute
  {
    public TextIsValidNameAttribute(string message, ValidatorSeverity severity) : base(message, severity) { }

    public override IValidator BuildValidator(Control control, object host) =>
      ValidatorFactory.Instance.CreateTextValidator(control, Severity, Message, IsValidName);

    private static bool IsValidName(string text)
    {
      if (string.IsNullOrEmpty(text) || !(char.IsLetter(text[0]) || text[0] == '_'))
        return false;
      foreach (char c in text)
        if (!(char.IsLetterOrDigit(c) || c == '_'))
          return false;
      return true;
    }
  }

  public class TextNotEmptyAttribute : ValidationAttribute
  {
    public TextNotEmptyAttribute(string message, ValidatorSeverity severity) : base(message, severity) { }

    public override IValidator BuildValidator(Control control, object host) =>
      ValidatorFactory.Instance.CreateTextValidator(control, Severity, Message, text => text.Trim().Length > 0);
  }

  public static class AutomaticValidatorAssigner
  {
    /// <summary>One validator per ValidationAttribute on the host's Control fields, in field order.</summary>
    public static IValidator[] BuildValidators(object host)
    {
      var validators = new List<IValidator>();
      foreach (FieldInfo field in host.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        if (field.GetValue(host) is Control control)
          foreach (ValidationAttribute attribute in field.GetCustomAttributes(typeof(ValidationAttribute), true))
            validators.Add(attribute.BuildValidator(control, host));
      return validators.ToArray();
    }
  }

  public class ValidatorFactory
  {
    public static readonly ValidatorFactory Instance = new ValidatorFactory();

    public IValidator CreateTextValidator(Control control, ValidatorSeverity severity, string message, Predicate<string> isValid) =>
      new TextValidator(control, severity, message, isValid);

    private class TextValidator : IValidator
    {
      private readonly Predicate<string> isValid_;

      public TextValidator(Control control, ValidatorSeverity severity, string message, Predicate<string> isValid)
      {
        Control = control;
        Severity = severity;
        Message = message;
        isValid_ = isValid;
      }

      public bool Validate(FormValidator validator) => isValid_(Control.Text);
      public ValidatorSeverity Severity { get; }
      public Control Control { get; }
      public string Message { get; }
    }
  }

  public class FormValidator
  {
    private readonly IValidator[] validators_;
    public FormValidator(IValidator[] validators) { validators_ = validators; }

    /// <summary>True when no IMPOSSIBLE validator fails.</summary>
    public bool IsValid(bool showMessages)
    {
      foreach (IValidator validator in FailedValidators())
        if (validator.Severity == ValidatorSeverity.IMPOSSIBLE)
          return false;
      return true;
    }

    public List<IValidator> FailedValidators()
    {
      var failed = new List<IValidator>();
      foreach (IValidator validator in validators_)
        if (!validator.Validate(this))
          failed.Add(validator);
      return failed;
    }
  }

  /// <summary>One form validator per provider, built from its validators the first time.</summary>
  public static class FormValidatorFactory
  {
    private static readonly ConditionalWeakTable<IValidatorProvider, FormValidator> validators_ =
      new ConditionalWeakTable<IValidatorProvider, FormValidator>();

    public static FormValidator GetFormValidator(IValidatorProvider provider) =>
      validators_.GetValue(provider, p => new FormValidator(p.Validators));
  }
}
