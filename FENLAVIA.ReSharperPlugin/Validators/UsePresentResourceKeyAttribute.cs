/*
 * A validation attribute for a text control on MoveStringToResourceInitialPage. It fails when the
 * selected resx file already stores the literal's value under a different key. BuildValidator
 * stores the host page and wraps the platform text validator in DynamicMessageValidator, whose
 * message can be changed later. IsResourceKeyUsed is the predicate, and on a conflict it rewrites
 * that message with the existing key. BuildValidator must run before the predicate, because both
 * fields the predicate reads are set there.
 */
using System;
using System.Windows.Forms;
using JetBrains.ReSharper.CommonControls.Validation;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.Util;

using FENLAVIA.ReSharperPlugin.Refactoring.UI;

namespace FENLAVIA.ReSharperPlugin.Validators
{
	public class UsePresentResourceKeyAttribute: ValidationAttribute
	{
		/// <summary>
		/// Set in BuildValidator; a host of any other type makes the cast throw
		/// InvalidCastException.
		/// </summary>
		private MoveStringToResourceInitialPage initialPage_;
		private readonly string format_;
		private DynamicMessageValidator validator_;

		public UsePresentResourceKeyAttribute(string formatMessage, ValidatorSeverity severity):
			base(formatMessage, severity)
		{
			// Formatted later with one argument, the key that already holds the value.
			format_ = formatMessage;
		}

		public override IValidator BuildValidator(Control control, object host)
		{
			try
			{
				Logger.BeginEvent("ReSharperPlugin::UsePresentResourceKeyAttribute::BuildValidator");
				if(control == null)
					throw new ArgumentNullException("control");
				initialPage_         = (MoveStringToResourceInitialPage)host;
				validator_           = new DynamicMessageValidator(ValidatorFactory.Instance.CreateTextValidator(control, Severity, Message, IsResourceKeyUsed));
				return validator_;
			}
			finally
			{
				Logger.EndEvent();
			}
		}

		private bool IsResourceKeyUsed(string resourceKey)
		{
			try
			{
				Logger.BeginEvent("ReSharperPlugin::UsePresentResourceKeyAttribute::IsResourceKeyUsed");
				// The read lock covers reading the literal's PSI value and any load of the resx
				// document through Values.
				using(ReadLockCookie.Create())
				{
					ResxFileItem selectedFile = initialPage_.SelectedResxFile;
					if(null != selectedFile)
					{
                        String value = Utils.StringLiteralUtil.GetValueSafety(initialPage_.Workflow.StringLiteral);
						foreach (var pair in selectedFile.Values)
						{
							// Example: the literal is "Cancel" and the file has CancelText=Cancel.
							// Typing Btn fails with the message formatted using CancelText, while
							// typing CancelText passes. Both comparisons are case-sensitive.
							if (Utils.StringUtil.Equal(value, pair.Value) && !Utils.StringUtil.Equal(resourceKey, pair.Key))
							{
								validator_.Message = string.Format(format_, pair.Key);
								return false;
							}
						}
					}
				}
			}
			finally
			{
				Logger.EndEvent();
			}

			// Also returned when no resx file is selected.
			return true;
		}
	}

	/// <summary>
	/// Forwards Validate, Severity and Control to the wrapped validator but keeps its own Message,
	/// which starts as the wrapped validator's message and can be replaced on each check.
	/// </summary>
	internal class DynamicMessageValidator: IValidator
	{
		private readonly IValidator validator_;
		private string message_;

		public DynamicMessageValidator(IValidator validator)
		{
			validator_ = validator;
			message_   = validator_.Message;
		}

		public bool Validate(FormValidator validator)
		{
			return validator_.Validate(validator);
		}

		public ValidatorSeverity Severity
		{
			get
			{
				return validator_.Severity;
			}
		}

		public Control Control
		{
			get
			{
				return validator_.Control;
			}
		}

		public string Message
		{
			get
			{
				return message_;
			}

			set
			{
				message_ = value;
			}
		}
	}
}
