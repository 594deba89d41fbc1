/*
 * Lays out the items of an ElementFlow around one selected item by filling in and starting one
 * storyboard per item. Items before the selection get a before-motion, the selected item gets a
 * flat motion at X 0, and items after it get an after-motion. Each motion comes from the item's
 * distance to the selection. Gaps, tilt and centring all come from Owner, so Owner must be set
 * before SelectElement is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace LearnPL.Controls
{
    public class CoverFlowLayout
    {
        public ElementFlow Owner { get; internal set; }

        public void SelectElement(int selectionIndex)
        {
            int i;

            for (i = 0; i < selectionIndex; i++)
            {
                var sb = Owner.PrepareTemplateStoryboard(i);
                PrepareStoryboard(sb, GetBeforeMotion(i - selectionIndex));
                sb.Begin(Owner.Viewport);
            }

            {
                var sb = Owner.PrepareTemplateStoryboard(selectionIndex);

                PrepareStoryboard(sb, GetSelectionMotion());
                sb.Begin(Owner.Viewport);
            }

            for (i = selectionIndex + 1; i < Owner.ContainerCount; i++)
            {
                var sb = Owner.PrepareTemplateStoryboard(i);
                PrepareStoryboard(sb, GetAfterMotion(i - selectionIndex));

                sb.Begin(Owner.Viewport);
            }
        }

        private void PrepareStoryboard(Storyboard sb, Motion motion)
        {
            // Children are taken by position. Child 0 must be a Rotation3DAnimation whose To is an
            // AxisAngleRotation3D, and children 1 to 3 must be DoubleAnimations for X, Y and Z.
            // The rotation object is changed in place.
            var aaRotation = ((Rotation3DAnimation) sb.Children[0]).To as AxisAngleRotation3D;
            var db1 = ((DoubleAnimation) sb.Children[1]);
            var db2 = ((DoubleAnimation) sb.Children[2]);
            var db3 = ((DoubleAnimation) sb.Children[3]);

            aaRotation.Angle = motion.Angle;
            aaRotation.Axis = motion.Axis;
            
            if (!Owner.LearnItemOpen)
                db1.To = motion.X - Owner.CenterOffset;
            else
                db1.To = motion.X;
            db2.To = motion.Y;
            db3.To = motion.Z;
        }

        private Motion GetBeforeMotion(int deltaIndex)
        {
            var toReturn = new Motion();
            var frontGap = Owner.LearnItemOpen ? Owner.FrontItemGapWhenOpen : Owner.FrontItemGap;
            toReturn.Axis = new Vector3D(0, 1, 0);
            // Deltas here are negative, and C# keeps the sign of a remainder, so -1 % 2 is -1 and
            // gives +1. With selection 3, item 2 tilts by +TiltAngle and item 1 (delta -2) by
            // -TiltAngle, so the tilt alternates.
            var direction = (deltaIndex % 2 == 0) ? -1 : 1;
            toReturn.Angle = Owner.TiltAngle * direction;
            toReturn.X = Owner.ItemGap * deltaIndex - frontGap;

            return toReturn;
        }

        private Motion GetAfterMotion(int deltaIndex)
        {
            var toReturn = new Motion();
            var frontGap = Owner.LearnItemOpen ? Owner.FrontItemGapWhenOpen : Owner.FrontItemGap;
            toReturn.Axis = new Vector3D(0, 1, 0);
            // Mirrors the before side: delta 1 tilts by -TiltAngle and delta 2 by +TiltAngle.
            var direction = (deltaIndex % 2 == 0) ? 1 : -1;
            toReturn.Angle = Owner.TiltAngle * direction;
            // With ItemGap 100 and a front gap of 150, delta 1 lands at X 250 and delta 2 at X
            // 350.
            toReturn.X = Owner.ItemGap * deltaIndex + frontGap;

            return toReturn;
        }

        private Motion GetSelectionMotion()
        {
            var toReturn = new Motion();
            toReturn.Angle = 0;
            toReturn.Axis = new Vector3D(0, 1, 0);
            toReturn.X = 0;
            // Z is never set for the other items, so they keep Z at 0 (a tilted card reaches less
            // than 1 to either side). The camera looks from Z 1000, so at 1 this card is in front.
            toReturn.Z = 1;

            return toReturn;
        }
    }
}
