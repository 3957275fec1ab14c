// Stand-in for the vendor's SigPlusNET control (namespace Topaz), which drives a signature pad and is
// served by no registry. It models one plugged-in pad holding its signature in memory, with only the
// members TopazPlugin calls. Tests give it strokes with AddPoint/PenUp and unplug it with Plugged;
// a run can name a file of strokes in SIGPLUS_STUB_STROKES ("x,y" lines, a blank line lifts the pen),
// read when capture starts and drawn one stroke every fifth sample, as a hand signs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private readonly List<List<Point>> _strokes = new List<List<Point>>();
        private readonly Queue<List<Point>> _input = new Queue<List<Point>>();
        private int _samples;
        private bool _penDown;
        private int _state;
        private int _comTest;
        private int _logicalYSize = 2000;
        private int _yStart;
        private int _yStop = 2000;

        /// <summary>Whether the pad is plugged in; only a plugged pad passes the com test.</summary>
        public bool Plugged { get; set; } = true;

        /// <summary>Adds a point to the current stroke while the tablet captures.</summary>
        public void AddPoint(int x, int y)
        {
            lock (_strokes)
            {
                if (_state != 1) return;
                if (!_penDown) _strokes.Add(new List<Point>());
                _penDown = true;
                _strokes[_strokes.Count - 1].Add(new Point(x, y));
            }
        }

        public void PenUp()
        {
            _penDown = false;
        }

        public int GetNumberOfStrokes()
        {
            lock (_strokes)
            {
                if (_input.Count > 0 && ++_samples % 5 == 0)
                {
                    _input.Dequeue().ForEach(p => AddPoint(p.X, p.Y));
                    PenUp();
                }
                return _strokes.Count;
            }
        }

        /// <summary>0 for a stroke that is not there.</summary>
        public int GetNumPointsForStroke(int stroke)
        {
            lock (_strokes) return stroke >= 0 && stroke < _strokes.Count ? _strokes[stroke].Count : 0;
        }

        public int GetPointXValue(int stroke, int point)
        {
            lock (_strokes) return _strokes[stroke][point].X;
        }

        public int GetPointYValue(int stroke, int point)
        {
            lock (_strokes) return _strokes[stroke][point].Y;
        }

        public void ClearTablet()
        {
            lock (_strokes) _strokes.Clear();
            _penDown = false;
        }

        /// <summary>With the com test on, the state becomes 1 only when the pad answers.</summary>
        public void SetTabletState(int state)
        {
            var capturing = _state != 1 && state == 1 && _comTest == 0;
            _state = state == 1 && _comTest == 1 && !Plugged ? 0 : state;
            var input = Environment.GetEnvironmentVariable("SIGPLUS_STUB_STROKES");
            if (capturing && File.Exists(input))
            {
                lock (_strokes)
                {
                    _input.Clear();
                    _input.Enqueue(new List<Point>());
                    foreach (var xy in File.ReadAllLines(input).Select(line => line.Split(',')))
                    {
                        if (xy.Length == 2) _input.Last().Add(new Point(int.Parse(xy[0]), int.Parse(xy[1])));
                        else _input.Enqueue(new List<Point>());
                    }
                }
            }
        }

        public int GetTabletState()
        {
            return _state;
        }

        public void SetTabletComTest(int comTest)
        {
            _comTest = comTest;
        }

        public int GetTabletLogicalXSize()
        {
            return 2000;
        }

        public int GetTabletLogicalYSize()
        {
            return _logicalYSize;
        }

        public void SetTabletLogicalYSize(int size)
        {
            _logicalYSize = size;
        }

        public int GetTabletYStart()
        {
            return _yStart;
        }

        public void SetTabletYStart(int yStart)
        {
            _yStart = yStart;
        }

        public int GetTabletYStop()
        {
            return _yStop;
        }

        public void SetTabletYStop(int yStop)
        {
            _yStop = yStop;
        }

        public void SetLCDCaptureMode(int mode)
        {
        }

        public void LCDClear()
        {
        }

        public void LCDRefresh(int mode, int x, int y, int width, int height)
        {
        }

        public void LCDSendGraphic(int destination, int mode, int x, int y, Bitmap graphic)
        {
        }
    }
}
