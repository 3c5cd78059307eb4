/*
 * Describes a keyboard shortcut as a key plus whether Control and Shift are held, and compares two
 * such descriptors by all three parts. The values are fixed at construction because the setters
 * are private, so a descriptor can serve as a lookup key. Equality and hashing agree, because the
 * hash uses only the key, and equal descriptors always share it.
 */
using System.Windows.Input;

namespace TimeChartComponent
{
    public class CommandKey
    {
        #region Constructor
        public CommandKey(Key key, bool control, bool shift)
        {
            InputKey = key;
            IsPressControl = control;
            IsPressShift = shift;
        }
        #endregion

        #region Property (public)
        /// <summary>
        /// 入力されたキーを取得します。
        /// </summary>
        public Key InputKey { private set; get; }
        /// <summary>
        /// コントールキーが押されているかを取得します。
        /// </summary>
        public bool IsPressControl { private set; get; }
        /// <summary>
        /// シフトキーが押されているかを取得します。
        /// </summary>
        public bool IsPressShift { private set; get; }
        #endregion

        #region Method (public operator)
        /// <summary>
        /// Compares field by field rather than by reference, so two separately built descriptors
        /// for Ctrl+S are equal. A null operand equals only another null.
        /// </summary>
        public static bool operator ==(CommandKey command1, CommandKey command2)
        {
            if (ReferenceEquals(command1, null) || ReferenceEquals(command2, null)) return ReferenceEquals(command1, command2);
            return command1.InputKey == command2.InputKey
                    && command1.IsPressControl == command2.IsPressControl
                    && command1.IsPressShift == command2.IsPressShift;
        }

        /// <summary>
        /// Exact negation of ==: true as soon as the key or either modifier flag differs.
        /// </summary>
        public static bool operator !=(CommandKey command1, CommandKey command2)
        {
            if (ReferenceEquals(command1, null) || ReferenceEquals(command2, null)) return !ReferenceEquals(command1, command2);
            return command1.InputKey != command2.InputKey
                    || command1.IsPressControl != command2.IsPressControl
                    || command1.IsPressShift != command2.IsPressShift;
        }

        /// <summary>
        /// The argument is cast directly to CommandKey, so it must be one. The same three-part
        /// comparison as == follows.
        /// </summary>
        public override bool Equals(object o)
        {
            CommandKey command = (CommandKey)o;
            return InputKey == command.InputKey
                    && IsPressControl == command.IsPressControl
                    && IsPressShift == command.IsPressShift;
        }

        /// <summary>
        /// Uses only the key's enum value, so Ctrl+S and Shift+S share a hash and Equals tells them
        /// apart.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)InputKey;
        }
        #endregion
    }
}
