/*
 * Represents one row of the variables list: a process variable with its PDO, PDO entry, name,
 * comment, offsets and live value. The parent list creates each row, fills these properties and
 * sets Parent, which every Can… property and action dereferences, so Parent must be set before the
 * row is bound. Commands forward to the parent, which checks edit mode and mapping rules and
 * rewrites the slave's PDOs. Online, the parent's cyclic read stores decoded values in Value, and
 * Update writes ValueToWrite back through the parent.
 */
using System;
using System.Linq;
using EcCore;
using EcViewPlugin;
using System.Windows;
using System.Windows.Input;
using EcViewModel.TreeVM;

namespace EcViewModel.ItemVM
{
	public class VariableViewModel : ViewModelBase, ListSelectionHelper.IItem
	{
		#region Fields

		/// <summary>
		/// Set by the parent's cyclic read; the != test compares object references, so each newly
		/// boxed value counts as a change and raises notifications.
		/// </summary>
		private object n_value;
		/// <summary>
		/// Entered by the user and kept after a write, so the same value can be sent again.
		/// </summary>
		private object n_valueToWrite;

		private RelayCommand n_updateCommand;
		private RelayCommand n_moveUpCommand;
		private RelayCommand n_moveDownCommand;
		private RelayCommand n_editCommand;
		private RelayCommand n_deleteCommand;

		#endregion

		#region Properties

		#region Commands

		public ICommand UpdateCommand
		{
			get
			{
				// Created on first access and cached; the predicate is evaluated again whenever
				// the command's availability is queried.
				return n_updateCommand
					?? (n_updateCommand = new RelayCommand(
						param => Update(),
						param => CanUpdate)
					);
			}
		}
		public ICommand MoveUpCommand
		{
			get
			{
				return n_moveUpCommand
					?? (n_moveUpCommand = new RelayCommand(
						param => MoveUp(),
						param => CanMoveUp)
					);
			}
		}
		public ICommand MoveDownCommand
		{
			get
			{
				return n_moveDownCommand
					?? (n_moveDownCommand = new RelayCommand(
						param => MoveDown(),
						param => CanMoveDown)
					);
			}
		}
		public ICommand EditCommand
		{
			get
			{
				return n_editCommand
					?? (n_editCommand = new RelayCommand(
						param => Edit(),
						param => CanEdit)
					);
			}
		}
		public ICommand DeleteCommand
		{
			get
			{
				return n_deleteCommand
					?? (n_deleteCommand = new RelayCommand(
						param => Delete(),
						param => CanDelete)
					);
			}
		}

		public bool CanUpdate
		{
			get
			{
				// Online, any output that is not a gap filler can be written; offline, Update
				// opens the edit dialog, so it follows CanEdit.
				if (Parent.Online)
					return IsEditable;			// Only editable variables can be updated manually

				return CanEdit;
			}
		}

		/// <summary>
		/// All four are false outside edit mode; the parent's IsVariablesEditOn setter calls
		/// Refresh on each row so they are read again. The parent's CanMove also requires
		/// CanDelete, so moving needs a changeable mapping.
		/// </summary>
		public bool CanMoveUp { get { if (!Parent.IsVariablesEditOn) return false; return Parent.CanMove(Pdo, PdoEntry, -1); } }
		public bool CanMoveDown { get { if (!Parent.IsVariablesEditOn) return false; return Parent.CanMove(Pdo, PdoEntry, 1); } }
		public bool CanEdit { get { if (!Parent.IsVariablesEditOn) return false; return Parent.CanEdit(Pdo, PdoEntry); } }
		public bool CanDelete { get { if (!Parent.IsVariablesEditOn) return false; return Parent.CanDelete(Pdo, PdoEntry); } }

		#endregion



		public VariablesPdoListViewModel Parent { get; set; }

		public string VariablePath { get; set; }
		public string VariableName { get; set; }

		public string Datatype { get; set; }

		public string Size { get; set; }
		public string Offset { get; set; }

		public string GroupInfo { get; set; }

		public bool IsEditable { get; set; }
		public bool HasFocus { get; set; }

		public string Comment { get; set; }

		public bool PdoOutput { get; set; }

		public uint PdoBitOffset { get; set; }

		public uint PdoBitSize { get; set; }

		public EcCore.EcSlaveVariables.Variable ProcessVariable { get; set; }
		public EcCore.EcSlavePdo.Pdo Pdo { get; set; }
		public EcCore.EcSlavePdo.PdoEntry PdoEntry { get; set; }


		public string FullName
		{
			get
			{
				// With complete names, VariableName already holds the full name, so the path is
				// not prepended twice; otherwise path "Box." and name "In" give "Box.In".
				if (Parent.ChangeCompleteVariableName) { return VariableName; }

				return VariablePath + VariableName;
			}
		}

		/// <summary>
		/// Gets and sets the name to display for this VariableViewModel.
		/// </summary>
		public string VariableNameToWrite
		{
			get { return VariableName; }
			set
			{
				if (value != VariableName)
				{
					// The parent then sets VariableName and VariablePath to the name the engine
					// kept, which may differ from value.
					this.Parent.UpdateVariableName(this.ProcessVariable, value, Parent.ChangeCompleteVariableName, this);
					OnPropertyChanged("VariableName");
					OnPropertyChanged("FullName");
				}
			}
		}

		/// <summary>
		/// Gets and sets the comment to display for this VariableViewModel.
		/// </summary>
		public string CommentToDisplay
		{
			// The list fills Comment with an empty string, never null. Replacing "\r\n" first
			// turns "a\r\nb" into "a b" rather than "a  b".
			get { return Comment.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " "); }
		}

		/// <summary>
		/// Gets and sets the comment to display for this VariableViewModel.
		/// </summary>
		public string VariableCommentToWrite
		{
			get { return Comment; }
			set
			{
				if (value != Comment)
				{
					this.Parent.UpdateVariableComment(this.ProcessVariable, value, this);
					OnPropertyChanged("Comment");
					OnPropertyChanged("CommentToDisplay");
				}
			}
		}

		/// <summary>
		/// Gets and sets the value to display for this VariableViewModel.
		/// </summary>
		public object Value
		{
			get { return this.n_value; }
			set
			{
				if (this.n_value != value)
				{
					this.n_value = value;
					OnPropertyChanged("Value");
					OnPropertyChanged("ValueAsString");
				}
			}
		}

		/// <summary>
		/// Gets and sets the value to display for this VariableViewModel.
		/// </summary>
		public string ValueAsString
		{
			get
			{
				// A null value shows "0", and booleans show as "1" or "0".
				string valueString = "0";

				if (Value != null)
				{
					if (Value is bool)
					{
						valueString = ((bool)this.Value) ? "1" : "0";
					}
					else
					{
						valueString = Value.ToString();
					}
				}

				return valueString;
			}
		}

		/// <summary>
		/// Gets and sets the value to update from this variable.
		/// </summary>
		public object ValueToWrite
		{
			get { return n_valueToWrite; }
			set
			{
				if (this.n_valueToWrite != value)
				{
					n_valueToWrite = value;
					OnPropertyChanged("ValueToWrite");
				}
			}
		}

		public EcCore.IEcCustomPropertyList CustomProperties { get; private set; }

		public string UMAddress { get; set; }
		#endregion


		public VariableViewModel(EcDevice device, EcSlave slave, MdpSlotViewModel slot,
									EcCore.EcSlaveVariables.Variable processVariable)
		{
			// A slot takes precedence over a slave; with neither, the properties come from the
			// device, as for the master's process image.
			if (slot != null)
			{
				CustomProperties = EcCustomPropertyList.CreateVariablesHelper(
									slot.ParentVm.Slave.CustomProperties, processVariable);
			}
			else if (slave == null)
			{
				CustomProperties = EcCustomPropertyList.CreateDeviceVariablesHelper(device,
																				processVariable);
			}
			else
			{
				CustomProperties = EcCustomPropertyList.CreateVariablesHelper(
									slave.CustomProperties, processVariable);
			}
		}


		#region ListSelectionHelper.IItem

		public string ToListSelectionItem()
		{
			// Gap entries may have no PDO entry; the master's process image has no slave of its own
			EcSlave slave = (ProcessVariable != null && ProcessVariable.Parent != null) ? ProcessVariable.Parent.Slave : Parent.GetSlave();
			// Identifies the row by slave, PDO, entry and name, e.g. address 1001, PDO 0x1A00,
			// entry 0x6000 subindex 1, name "In" gives "1001-0x1A00-0x6000-01-In". Missing parts
			// become 0, and a missing subindex becomes empty.
			return string.Format("{0:D4}-0x{1:X4}-0x{2:X4}-{3:00}-{4}",
				slave != null ? (object)slave.Address : 0,
				Pdo != null ? Pdo.Index : 0,
				PdoEntry != null ? PdoEntry.Index : 0,
				PdoEntry != null ? PdoEntry.Subindex : null,
				VariableName);
		}

		public void UpdateListSelectionItem(ListSelectionHelper.IItem item)
		{
			ListSelectionHelper.CopyItemProperties(item, this);
		}

		#endregion



		private void Update()
		{
			if (this.Parent.Online)
			{
				// The write parses the entered value by data type and writes it by bit offset.
				// Value changes only on success, so after a failure the last read value stays
				// shown.
				DialogsVM.ProgressDialogViewModelHelper.Show((object)Parent._DEVICE_VM.MainDialogVm, LangMan[2243].Text, () => {
					// Try to change online value
					if (Parent.WriteItemValueAsObj(this, n_valueToWrite))
					{
						// When success, change "current" value
						Value = n_valueToWrite;
					}
				}, false);

				// Lets the input box re-read the value to write after the attempt.
				OnPropertyChanged("ValueToWrite");
			}
			else
			{
				Edit();
			}
		}

		private void MoveUp()
		{
			Parent.MoveUp(Pdo, PdoEntry);
		}

		private void MoveDown()
		{
			Parent.MoveDown(Pdo, PdoEntry);
		}

		private void Edit()
		{
			// The dialog may rename the variable, change its comment or rebuild the whole list;
			// the notifications refresh this row in case it is still shown.
			Parent.Edit(this);

			OnPropertyChanged("VariableName");
			OnPropertyChanged("FullName");
			OnPropertyChanged("Comment");
		}

		private void Delete()
		{
			// PdoOutput selects which list's selection helper records the deletion; the parent
			// asks the user before deleting.
			Parent.Delete(Pdo, PdoEntry, PdoOutput);
		}
	}
}
