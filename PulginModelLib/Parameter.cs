/*
 * One tunable number with Min, Max, Plus, Value and DefValue, all plain read-write doubles, stored
 * by name through IParameterCollection.Add.
 */
namespace PulginModelLib
{
    public class Parameter
    {
        private double _min;
        private double _max;
        private double _plus;
        private double _value;
        private double _defValue;

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public double Plus
        {
            get { return _plus; }
            set { _plus = value; }
        }

        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public double DefValue
        {
            get { return _defValue; }
            set { _defValue = value; }
        }

        /// <summary>
        /// Value and DefValue both start as df, with no clamping to mi..ma: new Parameter(1, 10, 1,
        /// 5) gives Value 5, and later changes to Value leave DefValue at 5.
        /// </summary>
        public Parameter(double mi, double ma, double pls, double df)
        {
            _min = mi;
            _max = ma;
            _plus = pls;
            _value = df;
            _defValue = df;
        }
    }
}
