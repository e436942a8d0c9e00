using System;
using System.Drawing;
using torneTec.Visualization.Common;

namespace torneTec.Visualization.SpinButton
{
    /// <summary>
    /// Implements a Spin Button control for an integer value.
    /// </summary>
    public class IntegerSpinButton : SpinButtonItem
    {
        #region Members

        private bool m_FirstIncrement;
        private int m_InitialValue;
        private int m_CurrentValue;
        private bool m_Disabled;
        private const int cBigIncrementFactor = 10;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Constructs a Spin Button item that provides value edit of an integer value
        /// </summary>
        /// <param name="position"></param>
        /// <param name="parent"></param>
        public IntegerSpinButton(Rectangle position, IParentWindow parent)
            : base(position, parent) 
        { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the value of the spin button
        /// </summary>
        public int Value
        {
            get
            {
                return m_CurrentValue;
            }
            set
            {
                bool fireEvent = false;
                // Assigning the current value again raises no event.
                if (value != m_CurrentValue)
                {
                    fireEvent = true;
                }
                m_CurrentValue = value;
                if (fireEvent)
                {
                    // Raised after the field is updated, so handlers reading Value see the new
                    // value.
                    FireValueChanged();
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Delegate for notifying any subscribers of the ValueChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="newValue"></param>
        public delegate void SpinButtonValueChangedEventHandler(IntegerSpinButton sender, int newValue);
        
        /// <summary>
        /// Provides a notifcation that the spin button value has changed
        /// </summary>
        public event SpinButtonValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Event handler to request external processing or the visual component in case
        /// of up/down arrom button click or values drag. 
        /// </summary>
        public delegate int SpinButtonProcessIncrementDecrementEventHandler(SpinButtonItem sender);
        public event SpinButtonProcessIncrementDecrementEventHandler ProcessingIncrementDecrement;

        #endregion

        #region Control Actions

        /// <summary>
        /// Change value with big increment factor. 
        /// </summary>
        protected override void IncrementBig()
        {
            // A big step moves the value by 10, and a small step by 1.
            ProcessIncrementDecrement(cBigIncrementFactor);
        }

        /// <summary>
        /// Change value with small increment factor 
        /// </summary>
        protected override void IncrementSmall()
        {
            ProcessIncrementDecrement(1);
        }

        /// <summary>
        /// Decrement value with big increment factor
        /// </summary>
        protected override void DecrementBig()
        {
            ProcessIncrementDecrement((-1)*cBigIncrementFactor);
        }

        /// <summary>
        /// Decrement value with small increment factor
        /// </summary>
        protected override void DecrementSmall()
        {
            ProcessIncrementDecrement(-1);
        }

        /// <summary>
        /// Set delta value. 
        /// If the delta value is 0, then reset to old value 
        /// else evaluate the change.
        /// </summary>
        /// <param name="delta"></param>
        protected override void WriteDeltaValue(int delta)
        {
            // A zero delta restores the value captured at drag start and arms the next nonzero
            // delta to be added to whatever value the host reports then, not to that start value.
            if (delta == 0)
            {
                Value = m_InitialValue;
                m_FirstIncrement = true;
            }
            else
            {
                AssignDeltaValue(delta);
            }
        }

        /// <summary>
        /// Dragging of value starts
        /// </summary>
        protected override void DraggingStarts()
        {
            // Takes the baseline that later cumulative drag deltas are measured from.
            m_InitialValue = GetTextBoxValue();
        }

        /// <summary>
        /// Dragging of value has finished
        /// </summary>
        protected override void DraggingFinished()
        {
            // Later deltas again count from m_InitialValue until another zero delta arrives.
            m_FirstIncrement = false;
        }

        /// <summary>
        /// The spin box is in disabled mode
        /// </summary>
        protected override bool Disabled
        {
            get
            {
                return m_Disabled;
            }
        }

        /// <summary>
        /// Sets enable disable mode of the SpinButton control
        /// </summary>
        /// <param name="value">True = disabled</param>
        public void SetDisabled(bool value)
        {
            // Button states are reinitialised only when the mode actually changes.
            if (m_Disabled != value)
            {
                m_Disabled = value;
                InitButtonStates(new Point(Int32.MaxValue, Int32.MaxValue));
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Assigns the delta value 
        /// </summary>
        /// <param name="Delta"></param>
        private void AssignDeltaValue(int Delta)
        {
            int newValue;
            int currentValue;
            currentValue = GetTextBoxValue();
            // After a zero-delta reset, one delta is applied relative to the current value.
            // Otherwise the delta counts in total from the drag-start value, so with a start of
            // 40, deltas 3 then 5 give 43 then 45, not 48.
            if (m_FirstIncrement)
            {
                // Add delta value to the last value
                newValue = currentValue + Delta;
                m_FirstIncrement = false;
            }
            else
            {
                // Value consists out of init value and actual deltaValue
                newValue = (m_InitialValue + Delta);
            }

            this.Value = newValue;
        }

        /// <summary>
        /// Returns the value from textbox 
        /// </summary>
        /// <returns></returns>
        private int GetTextBoxValue()
        {
            int value = Value;
            // A subscribed host overrides the stored value as the base for every step. With
            // several subscribers, only the last handler's return value is used.
            if (ProcessingIncrementDecrement != null)
                value = ProcessingIncrementDecrement(this);
            return value;
        }

        /// <summary>
        /// Method computes increment/decrement of the value. 
        /// </summary>
        /// <param name="Factor"></param>
        private void ProcessIncrementDecrement(int Factor)
        {
            int newValue = GetTextBoxValue();
            // No range limit is applied to the stepped value.
            newValue += Factor;
            this.Value = newValue;
        }

        /// <summary>
        /// Method fires the value changed event
        /// </summary>
        private void FireValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, Value);
            }
        }

        #endregion
    }
}
