/*
 * Lets the user drag an element inside a panel by rewriting the element's top-left margin.
 * SetTarget hooks the element's mouse events. A left-button press records where in the element the
 * pointer grabbed it and captures the mouse, each move while dragging repositions the element, and
 * release ends the drag. Positions are measured against the panel and kept within the panel's
 * Width and Height.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace WebViewer
{
    public class DragDropControl
    {
        Size offset;
        Point sPos, ePos;

        bool dragging;
        FrameworkElement Target = null;
        Panel Parent = null;

        /// <summary>
        /// A null target keeps the previous Target, so with no earlier target the Cursor line below
        /// throws. Each call adds the handlers again, so calling it twice for one element runs
        /// every handler twice.
        /// </summary>
        public void SetTarget(Panel parent, FrameworkElement target)
        {
            Parent = parent;
            if (target != null) this.Target = target;
            

            this.Target.Cursor = Cursors.Hand;
            // Top and left alignment make the margin's Left and Top act as the element's position
            // inside the panel.
            this.Target.VerticalAlignment = VerticalAlignment.Top;
            this.Target.HorizontalAlignment = HorizontalAlignment.Left;
            this.Target.MouseLeftButtonDown += new MouseButtonEventHandler(Target_MouseLeftButtonDown);
            this.Target.MouseLeftButtonUp += new MouseButtonEventHandler(Target_MouseLeftButtonUp);
            this.Target.MouseMove += this.Target_MouseMove;
        }

        void Target_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {            
            sPos = e.GetPosition(Parent);
            double marginLeft = Target.Margin.Left;
            double marginTop = Target.Margin.Top;

            // The offset is the grab point measured from the element's top-left corner, so the
            // element does not jump to the pointer. For example, a press at (120, 80) on an
            // element with margin (100, 50) gives an offset of (20, 30).
            this.offset.Width = Math.Abs(this.sPos.X - marginLeft);
            this.offset.Height = Math.Abs(this.sPos.Y - marginTop);

            this.dragging = true;
            // Capturing the mouse keeps move and up events arriving even when the pointer leaves
            // the element during a fast drag.
            this.Target.CaptureMouse();
        }

        void Target_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.dragging == true)
            {
                this.ePos = e.GetPosition(Parent);

                this.Target.Margin = new Thickness(ePos.X - this.offset.Width, ePos.Y - this.offset.Height, 0, 0);
                // A negative Left or Top is set to 0, and the margin is rebuilt from the pointer
                // on the other axis; if either value is still negative, the element goes to (0,
                // 0).
                if (Target.Margin.Left < 0) Target.Margin = new Thickness(0, ePos.Y - this.offset.Height, 0, 0);
                if (Target.Margin.Top < 0) Target.Margin = new Thickness(ePos.X - this.offset.Width, 0, 0, 0);
                if (Target.Margin.Left < 0 || Target.Margin.Top < 0) Target.Margin = new Thickness(0, 0, 0, 0);

                // The far edges are clamped with Target.Width/Height and Parent.Width/Height, so
                // both elements need explicit sizes. The last two lines then pin the element to
                // the top-right or bottom-left corner whenever either of their listed conditions
                // still holds.
                if (Target.Margin.Left + Target.Width > Parent.Width) Target.Margin = new Thickness(Parent.Width - Target.Width,ePos.Y - this.offset.Height , 0, 0);
                if (Target.Margin.Top + Target.Height > Parent.Height) Target.Margin = new Thickness(ePos.X - this.offset.Width, Parent.Height - Target.Height, 0, 0);
                if (Target.Margin.Left + Target.Width > Parent.Width || Target.Margin.Top + Target.Height > Parent.Height) Target.Margin = new Thickness(Parent.Width - Target.Width, Parent.Height - Target.Height, 0, 0);

                if (Target.Margin.Left + Target.Width > Parent.Width || Target.Margin.Top < 0) Target.Margin = new Thickness(Parent.Width - Target.Width,  0, 0, 0);
                if (Target.Margin.Top + Target.Height > Parent.Height || Target.Margin.Left < 0) Target.Margin = new Thickness(0, Parent.Height - Target.Height, 0, 0);
            }
        }


        void Target_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release always ends the capture and the drag, even if no press started one.
            this.Target.ReleaseMouseCapture();
            this.dragging = false;
        }
    }
}
