/*
 * Validation attribute for the resource-key text of the move-to-resource page. BuildValidator
 * keeps the host page and wires a text validator to IsResourceKeyNotUsed. That check passes when
 * no resx file is selected, when the key is absent from the file, or when the key already holds
 * the same value as the string literal. It fails only when the key maps to a different value.
 */
using System;
using System.Windows.Forms;
using JetBrains.ReSharper.CommonControls.Validation;
using JetBrains.ReSharper.Util;
using JetBrains.ReSharper.Shell;
using FENLAVIA.ReSharperPlugin.Refactoring.UI;
using FENLAVIA.ReSharperPlugin.Utils;

namespace FENLAVIA.ReSharperPlugin.Validators
{
    public class IsResourceKeyNotUsedAttribute : ValidationAttribute
    {
        private MoveStringToResourceInitialPage initialPage_;

        public IsResourceKeyNotUsedAttribute(string message, ValidatorSeverity severity)
            : base(message, severity)
        {
        }

        public override IValidator BuildValidator(Control control, object host)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::IsResourceKeyNotUsedAttribute::BuildValidator");

                if (control == null)
                    throw new ArgumentNullException("control");

                // The host must be a MoveStringToResourceInitialPage; any other type makes this
                // cast throw InvalidCastException.
                initialPage_ = (MoveStringToResourceInitialPage) host;

                return ValidatorFactory.Instance.CreateTextValidator(control, Severity, Message,
                    IsResourceKeyNotUsed);
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        private bool IsResourceKeyNotUsed(string resourceKey)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::IsResourceKeyNotUsedAttribute::IsResourceKeyNotUsed");

                // The literal's value is read from the code model, so the check runs under a read
                // lock.
                using (ReadLockCookie.Create())
                {
                    ResxFileItem resxFile = initialPage_.SelectedResxFile;

                    if (resxFile != null)
                    {
                        string stringLiteralValue =
                            StringLiteralUtil.GetValueSafety(initialPage_.Workflow.StringLiteral);

                        // If string is not used.
                        if (!resxFile.Values.ContainsKey(resourceKey))
                            return true;

                        if (!Utils.StringUtil.Equal(stringLiteralValue, resxFile.Values[resourceKey]))
                            return false;
                    }

                    return true;
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }
    }
}
