/*
 * Backs a page that adds or edits a controller entry made of a name and a URL. ReceiveMessage
 * picks the mode: a message with the default ID means add, and any other ID means edit, with the
 * fields and the entry's index prefilled from the message. The save command is enabled only while
 * both fields hold non-blank text. It writes through the MultiProfileConfigContainer singleton,
 * then clears the fields. Cancel only clears them.
 */
using pelteNo.Utility;
using System.Windows;
using System.Windows.Input;

namespace pelteNo.View
{
    public class ControllerAddEditPageViewModel : BasePageViewModel
    {
        private string _controllerName;
        private string _ControllerUrl;
        private OperationType _opType;

        private int _userSelectedIndex;

        private ICommand _cmdSave;
        private ICommand _cmdCancel;

        /// <summary>
        /// OP_ADD is the first member and so the default value, which makes _opType add mode until
        /// ReceiveMessage runs.
        /// </summary>
        private enum OperationType
        {
            OP_ADD,
            OP_EDIT
        }

        public override ViaPages PageID
        {
            get
            {
                return ViaPages.PageControllerAddEdit;
            }
        }

        public override void ReceiveMessage(ViewModelMessage message)
        {
            if (message.MessageID == default(VMMessageIds))
            {
                _opType = OperationType.OP_ADD;
            }
            else
            {
                _opType = OperationType.OP_EDIT;
                // Any non-default ID is taken to mean that the message carries the entry being
                // edited.
                var msgEditController = message as MsgEditControllerEntry;

                ControllerName = msgEditController.ControllerName;
                ControllerUrl = msgEditController.ControllerUrl;
                // The stored index is what UpdateControllerEntry uses to find the entry it
                // replaces.
                _userSelectedIndex = msgEditController.SelectedIndex;
            }
        }

        public string ControllerName
        {
            get
            {
                return _controllerName;
            }

            set
            {
                _controllerName = value;
                OnPropertyChanged("ControllerName");
            }
        }


        public string ControllerUrl
        {
            get
            {
                return _ControllerUrl;
            }

            set
            {
                _ControllerUrl = value;
                OnPropertyChanged("ControllerUrl");
            }
        }


        //Command handlers
        public ICommand CmdSave
        {
            get
            {
                // Created on first access and reused after that; the setter can swap in another
                // command.
                if (_cmdSave == null)
                {
                    _cmdSave = new DelegateCommand(
                        param => this.OnSave(),
                        param => this.CanSave()
                        );
                }
                return _cmdSave;
            }
            set
            {
                _cmdSave = value;
            }
        }

        public ICommand CmdCancel
        {
            get
            {
                if (_cmdCancel == null)
                {
                    _cmdCancel = new DelegateCommand(
                        param => this.OnCancelCommand()

                    );
                }

                return _cmdCancel;
            }

            set
            {
                _cmdCancel = value;
            }

        }



        private bool CanSave()
        {
            // Whitespace counts as empty, so a name "A" with a URL of "  " gives false.
            return (!(string.IsNullOrWhiteSpace(_controllerName)) && (!string.IsNullOrWhiteSpace(_ControllerUrl)));
        }

        private void OnSave()
        {
            if (_opType == OperationType.OP_ADD)
            {
                MultiProfileConfigContainer.Instance.AddControllerEntry(_controllerName, _ControllerUrl);
            }
            else
            {
                MultiProfileConfigContainer.Instance.UpdateControllerEntry(this._controllerName, _ControllerUrl, _userSelectedIndex);
            }

            // Clearing through the properties raises change notifications for bound views. The
            // mode and index are kept, so a later save stays in the same mode unless
            // ReceiveMessage runs again.
            ControllerName = null;
            ControllerUrl = null;
        }

        private void OnCancelCommand()
        {
            ControllerName = null;
            ControllerUrl = null;
        }

        public ControllerAddEditPageViewModel(IViewModelManager vmManager)
            : base(vmManager)
        {
        }
    }

}
