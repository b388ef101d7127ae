/*
 * Registers the daemon stage that creates a MoveStringToResourceStageProcess for each supported
 * project file. It returns null otherwise, so no process runs for that file. The stage is ordered
 * after FileStructureCollectorStage, asks for both the error stripe and errors, and does not run
 * for invisible documents.
 */
using System;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Daemon.CSharp.Stages;
using JetBrains.ReSharper.Util;
using FENLAVIA.ReSharperPlugin.StageProcesses;

namespace FENLAVIA.ReSharperPlugin.Stages
{
    [DaemonStage]
    internal class MoveStringToResourceStage : CSharpDaemonStageBase
    {
        public override IDaemonStageProcess CreateProcess(IDaemonProcess process)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceStage::CreateProcess");

                if (!IsSupported(process.ProjectFile))
                    return null;

                return new MoveStringToResourceStageProcess(process);
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        public override ErrorStripeRequest NeedsErrorStripe(JetBrains.ReSharper.ProjectModel.IProjectFile projectFile)
        {
            return ErrorStripeRequest.STRIPE_AND_ERRORS;
        }

        public override Type[] StagesBefore
        {
            get { return new [] {typeof (FileStructureCollectorStage)};}
        }

        public override Type[] StagesAfter
        {
            // An empty array means no stage has to run after this one.
            get { return EmptyArray<Type>.Instance; }
        }

        public override bool RunForInvisibleDocuments
        {
            get { return false; }
        }

    }
}
