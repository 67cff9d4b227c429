namespace NumUtils {
    /// <summary>
    /// Only groups the integrand delegate types; it declares no fields or methods of its own.
    /// </summary>
    public class DelegateFunction {

        /// <summary>
        /// 피적분함수는 인수 double, 리턴값 double 
        /// </summary>
        public delegate double DoubleFun( double x );

        /// <summary>
        /// 피적분함수는 인수 double 두 개, 리턴값 double
        /// </summary>
        public delegate double TwoDoubleFun( double x, double y );
        
        /// <summary>
        /// 2중/3중적분 함수의 인수는 실수배열, 리턴값 실수, 
        /// **X의 차수는 적분의 차수이다
        /// </summary>
        public delegate double VectorFun( double[] x );
    }
}
