/*
 * Declares WPF attached properties that describe an order on any element, and a static bag that
 * copies them off one element. Populate reads each property into the bag's shared static state,
 * overwriting what the last call left there. For quantity, action, type and advance options, a
 * value that is not set locally on the element is stored as null. Offset, AutoPrice and OrderBar
 * fall back to their defaults.
 */
using System;
using System.Windows;

using QuadaRo.Infrastructure.MVVM.ViewModels;

using QuadaRo.Domain.OX.Managed;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public static class Properties
    {
        #region PropertyBag

        public static class PropertyBag
        {
            public static double? Quantity { get; set; }
            public static OrderAction? Action { get; set; }
            public static OrderType? Type { get; set; }

            public static int Offset { get; set; }
            public static AutoPrice AutoPrice { get; set; }

            public static bool OrderBar { get; set; }
            public static string AdvanceOptions { get; set; }
            /// <summary>
            /// Each read sits in its own try block, so a failed read, such as GetValue called from
            /// a thread other than the element's own, resets only that one value. Returns true only
            /// when both Action and Type hold a local value.
            /// </summary>
            public static bool Populate(DependencyObject obj)
            {
                try
                {
                    AdvanceOptions = Properties.GetAdvanceOptions(obj);
                    // Qualified as Properties.AdvanceOptions because, inside this class, the bare
                    // name means the string property rather than the dependency property. A value
                    // of null means it was never set locally, while an empty string means it was
                    // set to empty.
                    if (obj.ReadLocalValue(Properties.AdvanceOptions) == DependencyProperty.UnsetValue)
                        AdvanceOptions = null;
                }
                catch (InvalidOperationException)
                {
                    AdvanceOptions = null;
                }


                try
                {
                    Quantity = Properties.GetQuantity(obj);
                    if (obj.ReadLocalValue(Properties.QuantityProperty) == DependencyProperty.UnsetValue)
                        Quantity = null;
                }
                catch (InvalidOperationException)
                {
                    Quantity = null;
                }

                try
                {
                    Action = Properties.GetAction(obj);
                    if (obj.ReadLocalValue(Properties.ActionProperty) == DependencyProperty.UnsetValue)
                        Action = null;
                }

                catch (InvalidOperationException)
                {
                    Action = null;
                }

                try
                {
                    Type = Properties.GetType(obj);
                    if (obj.ReadLocalValue(Properties.TypeProperty) == DependencyProperty.UnsetValue)
                        Type = null;
                }

                catch (InvalidOperationException)
                {
                    Type = null;
                }

                // Offset, AutoPrice and OrderBar skip the local-value check, so an element that
                // never set them yields 0, AutoPrice.None and false, the same as after a failed
                // read.
                try
                {
                    Offset = Properties.GetOffset(obj);
                }
                catch (InvalidOperationException)
                {
                    Offset = 0;
                }

                try
                {
                    AutoPrice = Properties.GetAutoPrice(obj);
                }
                catch (InvalidOperationException)
                {
                    AutoPrice = AutoPrice.None;
                }

                try
                {
                    OrderBar = Properties.GetOrderBar(obj);
                }
                catch (InvalidOperationException)
                {
                    OrderBar = false;
                }


                return (null != Action && null != Type);
            }
        }

        #endregion

        #region Attached Dependency Properties

        /// <summary>
        /// The default is written as 0.0 because WPF requires the default value to match the
        /// registered type double. An int 0 would be rejected when the property is registered.
        /// </summary>
        public static readonly DependencyProperty QuantityProperty = DependencyProperty.RegisterAttached(
            "Quantity", typeof(double), typeof(Properties),
            new UIPropertyMetadata(0.0)
        );
        public static double GetQuantity(DependencyObject obj)
        {
            return (double)obj.GetValue(QuantityProperty);
        }

        public static void SetQuantity(DependencyObject obj, double value)
        {
            obj.SetValue(QuantityProperty, value);
        }


        /// <summary>
        /// Action is registered without metadata, and Type with null metadata, so each gets the
        /// default enum value. Populate tells such a default apart from a real setting through
        /// ReadLocalValue.
        /// </summary>
        public static readonly DependencyProperty ActionProperty = DependencyProperty.RegisterAttached(
            "Action", typeof(OrderAction), typeof(Properties)
        );
        
        public static OrderAction GetAction(DependencyObject obj)
        {
            return (OrderAction)obj.GetValue(ActionProperty);
        }

        public static void SetAction(DependencyObject obj, OrderAction value)
        {
            obj.SetValue(ActionProperty, value);
        }


        public static readonly DependencyProperty TypeProperty = DependencyProperty.RegisterAttached(
            "Type", typeof(OrderType), typeof(Properties), null
        );
        public static OrderType GetType(DependencyObject obj)
        {
            return (OrderType)obj.GetValue(TypeProperty);
        }

        public static void SetType(DependencyObject obj, OrderType value)
        {
            obj.SetValue(TypeProperty, value);
        }


        public static readonly DependencyProperty OffsetProperty = DependencyProperty.RegisterAttached(
            "Offset", typeof(int), typeof(Properties),
            new UIPropertyMetadata(0)
        );
        public static int GetOffset(DependencyObject obj)
        {
            return (int)obj.GetValue(OffsetProperty);
        }

        public static void SetOffset(DependencyObject obj, int value)
        {
            obj.SetValue(OffsetProperty, value);
        }


        public static readonly DependencyProperty AutoPriceProperty = DependencyProperty.RegisterAttached(
            "AutoPrice", typeof(AutoPrice), typeof(Properties),
            new UIPropertyMetadata(AutoPrice.None)
        );
        public static AutoPrice GetAutoPrice(DependencyObject obj)
        {
            return (AutoPrice)obj.GetValue(AutoPriceProperty);
        }

        public static void SetAutoPrice(DependencyObject obj, AutoPrice value)
        {
            obj.SetValue(AutoPriceProperty, value);
        }


        public static readonly DependencyProperty OrderBarProperty = DependencyProperty.RegisterAttached(
            "OrderBar", typeof(bool), typeof(Properties),
            new UIPropertyMetadata(false)
        );
        public static bool GetOrderBar(DependencyObject obj)
        {
            return (bool)obj.GetValue(OrderBarProperty);
        }

        public static void SetOrderBar(DependencyObject obj, bool value)
        {
            obj.SetValue(OrderBarProperty, value);
        }

        /// <summary>
        /// Unlike the other fields, this one has no Property suffix and shares its name with the
        /// string property in PropertyBag. Its default is an empty string.
        /// </summary>
        public static readonly DependencyProperty AdvanceOptions = DependencyProperty.RegisterAttached(
            "AdvanceOptions", typeof(string), typeof(Properties),
            new UIPropertyMetadata("")
        );

        public static string GetAdvanceOptions(DependencyObject obj)
        {
            return (string)obj.GetValue(AdvanceOptions);
        }

        public static void SetAdvanceOptions(DependencyObject obj, string value)
        {
            obj.SetValue(AdvanceOptions, value);
        }

        #endregion
    }
}
