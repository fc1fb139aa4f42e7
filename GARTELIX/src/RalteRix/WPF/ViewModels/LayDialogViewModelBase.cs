/*
 * Base for view models shown by LayDialog. It carries the bound Title and the Yes/No commands, and
 * closing means raising RequestClose, which the dialog host listens to. Yes and No close with a
 * plain result whose Parameters stay null. A dialog that must hand data back, as the task list
 * expects under BackupTask, has to build a LayDialogResult with Parameters and pass it to Close,
 * for instance from an override of ExecuteYesCommand.
 */
using System;
using LayUI.Wpf.Enum;
using LayUI.Wpf.Global;
using Prism.Commands;
using Prism.Mvvm;

namespace RalteRix.WPF.ViewModels
{
    /// <summary>
    /// 对话框视图模型基类
    /// </summary>
    public abstract class LayDialogViewModelBase : BindableBase, ILayDialogAware
    {
        private string _Title;
        /// <summary>
        /// 对话框标题
        /// </summary>
        public string Title
        {
            get { return _Title; }
            // SetProperty notifies only when the title actually changes.
            set { SetProperty(ref _Title, value); }
        }

        /// <summary>
        /// 确定
        /// </summary>
        public DelegateCommand YesCommand { get; }

        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand NoCommand { get; }

        /// <inheritdoc/>
        public event Action<ILayDialogResult> RequestClose;

        protected LayDialogViewModelBase()
        {
            YesCommand = new DelegateCommand(ExecuteYesCommand);
            NoCommand = new DelegateCommand(ExecuteNoCommand);
        }

        /// <inheritdoc/>
        public virtual void OnDialogOpened(ILayDialogParameter parameters)
        {
        }

        /// <summary>
        /// Overridable; the base version closes with Yes and no parameters.
        /// </summary>
        public virtual void ExecuteYesCommand()
        {
            Close(true);
        }

        public virtual void ExecuteNoCommand()
        {
            Close(false);
        }

        /// <summary>
        /// 关闭对话框并返回结果
        /// </summary>
        public void Close(LayDialogResult result)
        {
            // With no subscriber, nothing happens and no dialog closes.
            RequestClose?.Invoke(result);
        }

        /// <summary>
        /// 关闭对话框，true 为确定，false 为取消
        /// </summary>
        public void Close(bool result)
        {
            // Parameters is left null, so a callback that reads values from this result gets a
            // NullReferenceException.
            Close(new LayDialogResult { Result = result ? ButtonResult.Yes : ButtonResult.No });
        }
    }
}
