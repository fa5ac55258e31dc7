using System.Linq;
using System.Linq.Expressions;

namespace NVIDIA.UpdateService.Backend
{
    /// <summary>
    /// Stands for a backend that was not found: every function does nothing, leaves its out
    /// arguments at their defaults and answers <see cref="ReturnCode.RETURN_CODE_NOTINIT"/>.
    /// </summary>
    public sealed class NullNativeMethod : NativeMethodAccessor
    {
        public override T Load<T>()
        {
            var invoke = typeof(T).GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(x => Expression.Parameter(x.ParameterType, x.Name)).ToList();
            var body = parameters.Where(x => x.IsByRef).Select(x => (Expression)Expression.Assign(x, Expression.Default(x.Type))).ToList();
            body.Add(invoke.ReturnType == typeof(ReturnCode)
                ? Expression.Constant(ReturnCode.RETURN_CODE_NOTINIT)
                : (Expression)Expression.Default(invoke.ReturnType));

            return Expression.Lambda<T>(Expression.Block(invoke.ReturnType, body), parameters).Compile();
        }

        public override void Initialize()
        {
        }
    }
}
