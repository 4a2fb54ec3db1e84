using System.Reflection;
using DRADELIN.Base.Common.Utils.Reflection;

namespace DRADELIN.Base.Common.Utils.Generic
{
    /// <summary>
    /// 原对象的简单代理
    /// </summary>
    /// <example>
    /// class MyProxy:Proxy
    ///{
    ///    string MyProperty { get; set; }
    ///}
    ///MyProxy proxy=new MyProxy(originClass);
    /// proxy.MyProperty="";
    /// proxy.FillOrigin(originClass);
    /// </example>
    public class Proxy<T> : Proxy
    {
        public Proxy(T origin) : base(origin) { }

        /// <summary>
        /// Copies this proxy's instance fields and properties, public and non-public, onto origin.
        /// The origin passed here need not be the one given to the constructor.
        /// </summary>
        public void FillOrigin(T origin)
        {
            ReflectionUtils.FillObject(origin, this, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}
