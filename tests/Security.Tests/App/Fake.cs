using System.Reflection;

namespace Security.Tests.App
{
    /// <summary>
    /// An interface stand-in that records each call and answers with a value (or a function of the arguments) set per
    /// method name, else the default (completed tasks for async methods).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public readonly List<(string Name, Type[] Types, object[] Args)> Calls = new();
        public readonly Dictionary<string, object> Returns = new();

        public T Object => (T)(object)this;

        public static Fake<T> Create() => (Fake<T>)(object)DispatchProxy.Create<T, Fake<T>>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls)
                Calls.Add((method.Name, method.IsGenericMethod ? method.GetGenericArguments() : Type.EmptyTypes, args));
            Returns.TryGetValue(method.Name, out var value);
            if (value is Func<object[], object> answer)
                value = answer(args);
            var type = method.ReturnType;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GenericTypeArguments[0])
                    .Invoke(null, [value ?? Default(type.GenericTypeArguments[0])]);
            return value ?? (type == typeof(void) ? null : Default(type));
        }

        private static object Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
