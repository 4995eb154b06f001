/*
 * Four callbacks, each receiving the ProcessTask; OnFailed also gets the exception and
 * OnOverallProgress a long progress value.
 */
using System;

namespace MELNORIX.Ui.UiModels.ViewModels
{
    public interface IProcessTaskCallback
    {
        void OnFinished(ProcessTask process);
        void OnCanceled(ProcessTask process);
        void OnFailed(ProcessTask process, Exception occurredError);
        void OnOverallProgress(ProcessTask process, long progress);
    }
}
