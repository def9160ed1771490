// Stand-in for UniRx's ReactiveProperty<T>: holds a value and tells each subscriber its current value on
// subscribe and every change after it (setting the same value again tells no one).
using System;
using System.Collections.Generic;

namespace UniRx
{
    public class ReactiveProperty<T>
    {
        private T value;
        private readonly List<Action<T>> observers = new List<Action<T>>();

        public ReactiveProperty()
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) {
                    return;
                }
                this.value = value;
                foreach (Action<T> observer in observers.ToArray()) {
                    observer(value);
                }
            }
        }

        public IDisposable Subscribe(Action<T> onNext)
        {
            observers.Add(onNext);
            onNext(value);
            return new Subscription(this, onNext);
        }

        private sealed class Subscription : IDisposable
        {
            private ReactiveProperty<T> owner;
            private readonly Action<T> onNext;

            public Subscription(ReactiveProperty<T> owner, Action<T> onNext)
            {
                this.owner = owner;
                this.onNext = onNext;
            }

            public void Dispose()
            {
                if (owner != null) {
                    owner.observers.Remove(onNext);
                    owner = null;
                }
            }
        }

        public override string ToString()
        {
            return value == null ? "null" : value.ToString();
        }
    }
}
