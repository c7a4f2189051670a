/*
 * Carries the rectangle of a drag selection to event handlers; SelectionRect is set in the
 * constructor and cannot be changed from outside.
 */
using System;
using System.Windows;

namespace TransferUI.Utilities.ListViewSquareSelect
{
    public class RecangleSelectionEventArgs : EventArgs
    {
        public RecangleSelectionEventArgs(Rect selectionRect)
        {
            SelectionRect = selectionRect;
        }

        /// <summary>
        /// 选择矩形
        /// </summary>
        public Rect SelectionRect { get; private set; }
    }
}
