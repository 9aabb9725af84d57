/*
 * Colors the status diagram in MainWindow by grade and runs a running-light animation on its
 * ellipses. Slot 0 is the single net0 shape and slots 1 to 4 each own three shapes, netN_1 to
 * netN_3; DoAnimate steps through only the first two shapes of each slot, while ClearAnimate
 * removes every orange stroke at once.
 */
using System.Windows.Media;
using System.Windows.Shapes;


namespace JX3NetAssist
{
    public class NetGraph
    {
        public MainWindow window;
        /// <summary>
        /// The eight shapes DoAnimate lights in order; net0 and the netN_3 shapes are not part of
        /// it.
        /// </summary>
        private Ellipse[] ellipses;

        /// <summary>
        /// Counts DoAnimate calls; it picks the position in the animation cycle.
        /// </summary>
        private int animateIndex = 0;

        public NetGraph(MainWindow window)
        {
            this.window = window;
            this.ellipses = new Ellipse[] { 
                this.window.net1_1, this.window.net1_2,
                this.window.net2_1, this.window.net2_2, 
                this.window.net3_1, this.window.net3_2, 
                this.window.net4_1, this.window.net4_2
            };
        }

        public void ResetMonGraph()
        {
            // Covers slots 0 through 4, so net0 and all four groups go back to white.
            for (int neti = 0; neti < 5; neti++)
            {
                SetGraphColor(neti, Grade.NULL);
            }
        }

        public void SetGraphColor(int netIndex, Grade grade)
        {
            // Any grade not named below leaves the shapes white.
            Color color = Colors.White;
            switch (grade)
            {
                case Grade.NULL:
                    color = Colors.White;
                    break;
                case Grade.EXCELLENT:
                    color = Colors.DeepSkyBlue;
                    break;
                case Grade.GOOD:
                    color = Colors.Turquoise;
                    break;
                case Grade.BAD:
                    color = Colors.NavajoWhite;
                    break;
                case Grade.BROKEN:
                    color = Colors.Tomato;
                    break;
            }
            var brush = new SolidColorBrush(color);
            switch (netIndex)
            {
                case 1:
                    {
                        window.net1_1.Fill = brush;
                        window.net1_2.Fill = brush;
                        window.net1_3.Fill = brush;

                        break;
                    }
                case 2:
                    {
                        window.net2_1.Fill = brush;
                        window.net2_2.Fill = brush;
                        window.net2_3.Fill = brush;

                        break;
                    }
                case 3:
                    {
                        window.net3_1.Fill = brush;
                        window.net3_2.Fill = brush;
                        window.net3_3.Fill = brush;

                        break;
                    }
                case 4:
                    {
                        window.net4_1.Fill = brush;
                        window.net4_2.Fill = brush;
                        window.net4_3.Fill = brush;

                        break;
                    }
                // Slot 0 and any number outside 1 to 4 color net0.
                default:
                    {
                        window.net0.Fill = brush;
                        break;
                    }
            }
        }

        public void DoAnimate()
        {
            // One cycle is 40 calls: calls 0 to 7 each add one orange stroke, call 8 clears them,
            // and calls 9 to 39 change nothing. E.g. animateIndex 43 gives i 3, the fourth shape.
            int i = animateIndex % (5 * this.ellipses.Length);

            if (i == this.ellipses.Length)
            {
                ClearAnimate();
            }

            if (i < this.ellipses.Length)
            {
                ellipses[i].Stroke = Brushes.Orange;
            }

            animateIndex++;
        }
        
        public void ClearAnimate()
        {
            foreach (var ellipse in ellipses)
            {
                ellipse.Stroke = null;
            }
        }
    }
}
