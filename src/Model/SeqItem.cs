/*
 * One step of a sequence, holding an index, a power level, lamp and shutter states and a duration,
 * each in a bindable property whose setter rounds or clamps what it stores. FromCsv builds a step
 * from one comma-separated line through those same setters, so imported values get the same limits
 * as edited ones. DisplayIndex and IsVisible are derived, and the Index, LightItem and ShutterItem
 * setters raise their notifications.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Runtime.CompilerServices;
using Thorlabs.Device.Plugin.Common;
using Thorlabs.Device.Shared.Helper;

namespace Thorlabs.Device.Plugin.Model
{
    public class SeqItem : BindableBase
    {
        ushort index;

        float _power;

        int _duration;

        int _minDuration = 1;

        bool isSelected;

        bool isFocused;

        bool isVisible;


        Light lightItem;

        Shutter shutterItem;


        public ushort Index
        {
            get
            {
                return index;
            }

            // A change notifies DisplayIndex, not Index itself.
            set
            {
                if (index != value)
                {
                    index = value;
                    OnPropertyChanged("DisplayIndex");
                }
            }
        }

        public float Power
        {
            get
            {
                return _power;
            }

            // Rounds half up to one decimal, then clamps to 0.1–100 after the change test. So
            // 123.456 rounds to 123.5 and is stored as 100, and 0.04 rounds to 0 and becomes 0.1.
            set
            {
                float v = (float)ValueRound(value, 1);
                if (_power != v)
                {
                    if (v < 0.1)
                    {
                        v = 0.1f;
                    }
                    if (v > 100)
                    {
                        v = 100f;
                    }
                    SetProperty(ref _power, v);
                }
            }
        }

        /// <summary>
        /// Lower bound for Duration; raising it does not re-clamp a Duration already stored.
        /// </summary>
        public int Minduration
        {
            get
            {
                return _minDuration;
            }

            set
            {
                SetProperty(ref _minDuration, value);
            }
        }


        public int Duration
        {
            get
            {
                return _duration;
            }

            // Values under Minduration are raised to it, so 0 becomes 1 with the default. Values
            // above 36000000 are dropped and the old duration kept.
            set
            {
                if (value < _minDuration)
                {
                    value = _minDuration;
                }
                if (_duration != value && value <= 36000000)
                {
                    SetProperty(ref _duration, value);
                }
            }
        }

        public int LightDuration { get; set; }

        public int PowerDuration { get; set; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                if (isSelected != value)
                {
                    SetProperty(ref isSelected, value);
                }
            }
        }

        public bool IsFocused
        {
            get
            {
                return isFocused;
            }

            set
            {
                if (isFocused != value)
                {
                    SetProperty(ref isFocused, value);
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                // Ignores the stored isVisible and reports true only when LightItem is On.
                if (lightItem != Light.On)
                {
                    return false;
                }
                return true;
            }

            set
            {
                if (isVisible != value)
                {
                    SetProperty(ref isVisible, value);
                }
            }
        }

        public double DurationMS
        {
            get
            {
                // No notification is raised for this when Duration changes.
                return _duration * 1000.0;
            }
        }

        public ushort DisplayIndex
        {
            // Index counted from 1; Index 65535 wraps to 0. The setter discards its value.
            get
            {
                return (ushort)(Index + 1);
            }
            set
            {
            }
        }


        public Light LightItem
        {
            get
            {
                return lightItem;
            }

            set
            {
                SetProperty(ref lightItem, value);
                this.OnPropertyChanged("IsVisible");
            }
        }

        public Shutter ShutterItem
        {
            get
            {
                return shutterItem;
            }

            set
            {
                SetProperty(ref shutterItem, value);
                this.OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Expects index, power, lamp, shutter and duration in that order, e.g. 2,55.5%,On,Open,30,
        /// with percent signs trimmed from power. Any failure is logged and rethrown as a plain
        /// Exception whose message is the quoted line.
        /// </summary>
        public static SeqItem FromCsv(string csvLine)
        {
            try
            {
                string[] contents = csvLine.Split(',');
                SeqItem item = new SeqItem();
                item.Index = Convert.ToUInt16(contents[0]);
                item.Power = Convert.ToSingle(contents[1].Trim(new char[] { '%' }));
                item.LightItem = (Light)System.Enum.Parse(typeof(Light), contents[2]);
                item.ShutterItem = (Shutter)System.Enum.Parse(typeof(Shutter), contents[3]);
                item.Duration = Convert.ToInt32(contents[4]);

                return item;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                throw new Exception("'"+csvLine+"'");
            }
        }

        /// <summary>
        /// Converts to decimal, scales by 10^x, adds a half and truncates, so 12.35f gives 123.5 +
        /// 0.5 = 124, then 12.4. Negative values truncate toward zero.
        /// </summary>
        private double ValueRound(float v, int x)
        {
            int n = (int)Math.Pow(10, x);
            int rv = (int)((decimal)v * n + 0.5m);
            return (1.0 * rv) / n;
        }
    }
}
