/*
 * Validation attribute that passes only when the move-to-resource page has a selected resx file
 * and that file is loaded. BuildValidator keeps the host page for the check and attaches the check
 * to the control as a text validator.
 */
using System;
using System.Windows.Forms;
using JetBrains.ReSharper.CommonControls.Validation;
using JetBrains.ReSharper.Util;
using FENLAVIA.ReSharperPlugin.Refactoring.UI;

namespace FENLAVIA.ReSharperPlugin.Validators
{
    public class ValidResxFileAttribute : ValidationAttribute
    {
        private MoveStringToResourceInitialPage initialPage_;

        public ValidResxFileAttribute(string message, ValidatorSeverity severity) : base(
            message, severity)
        {
        }

        public override IValidator BuildValidator(Control control, object host)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::ValidResxFileAttribute::BuildValidator");

                if (control == null)
                    throw new ArgumentNullException("control");

                initialPage_ = (MoveStringToResourceInitialPage) host;

                return ValidatorFactory.Instance.CreateTextValidator(control, Severity,
                    Message, IsValidResxFile);
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// The typed text is ignored. The result depends only on the page's current selection,
        /// which is read again on each validation.
        /// </summary>
        private bool IsValidResxFile(string s)
        {
            return initialPage_.SelectedResxFile != null && initialPage_.SelectedResxFile.IsLoaded;
        }
    }
}
