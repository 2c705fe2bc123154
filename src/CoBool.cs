/*
 * Combines boolean votes held by tokens into one value, by OR or by AND. Setting a token's value
 * only marks its owner dirty; the combined value is recomputed on the next read of Value, while
 * claiming or releasing a token forces the recompute at once. Changed is raised from Update only
 * when the result differs from the cached one. The constructor claims the first token as
 * BaseToken, which BaseValue reads and writes.
 */
using System;
using System.Collections.Generic;

namespace Evnonex
{
    public class CoBool : IClosable
    {
        /// <summary>
        /// OR gives true if any token is true, AND only if all are.
        /// </summary>
        public enum Modes { OR = 0, AND }

        public class Token : IClosable
        {
            private CoBool owner;
            private bool value;

            public Token(CoBool owner)
            {
                this.owner = owner;
            }

            public bool Value
            {
                get { return value; }
                set
                {
                    var oldValue = this.value;
                    this.value = value;
                    // No recompute happens here, so Changed is raised only at the next Update,
                    // such as a read of Value.
                    if (oldValue != this.value) owner.SetDirty();
                }
            }

            public void Release()
            {
                // Close nulls owner, so a second Release does nothing.
                if (owner == null) return;
                owner.ReleaseToken(this);
            }

            public void Close()
            {
                owner = null;
            }

            public void Update(bool force = false)
            {
                owner.Update(force);
            }
        }

        public Modes mode = Modes.AND;

        private bool cachedValue;
        private LinkedList<Token> tokens = new LinkedList<Token>();
        private bool isDirty = true;
        private Action<CoBool> OnChanged;

        public CoBool(bool initial)
        {
            // BaseToken is always the first node in the list, since it is claimed before any
            // other.
            BaseToken = ClaimToken(initial);
        }

        public bool Value
        {
            get
            {
                if (isDirty) Update();
                return cachedValue;
            }
        }

        public bool BaseValue
        {
            get
            {
                return BaseToken.Value;
            }
            set
            {
                BaseToken.Value = value;
            }
        }

        /// <summary>
        /// The conversion reads Value, so it may run Update and raise Changed.
        /// </summary>
        public static implicit operator bool(CoBool c) { return c.Value; }

        public void Close()
        {
            OnChanged = null;

            if (tokens != null)
            {
                tokens.CloseItems();
                tokens.Clear();
                tokens = null;
            }
        }

        public Token BaseToken
        {
            get; protected set;
        }

        public Token ClaimToken(bool value)
        {
            var t = new Token(this);
            tokens.AddLast(t);

            // A false value leaves the token unchanged and marks nothing dirty, so the forced
            // Update is what counts the new token.
            t.Value = value;
            Update(true);

            return t;
        }

        public void ReleaseToken(Token token)
        {
            // Ignored once the CoBool is closed, because tokens is then null.
            if (token == null || tokens == null) return;
            tokens.Remove(token);
            token.Close();
            Update(true);
        }

        public event Action<CoBool> Changed
        {
            add { OnChanged += value; }
            remove { OnChanged -= value; }
        }

        public void SetDirty()
        {
            isDirty = true;
        }

        public void Update(bool force = false)
        {
            // An empty token list returns early, even with force, because reading tokens.First
            // below needs at least one token.
            if (tokens.Count == 0 || (!force && !isDirty)) return;

            isDirty = false;
            var lastCached = cachedValue;

            // The first token seeds cc and is read again in the loop, which does not change the
            // result. A break inside the switch falls through to the break after it and ends the
            // loop early, while continue skips that break. For AND with [true, false, true], cc
            // goes true, then false, and stops. An unknown mode keeps the first token's value.
            bool cc;
            var node = tokens.First;
            cc = node.Value.Value;

            for (; node != null; node = node.Next)
            {
                switch (mode)
                {
                    case Modes.OR:
                        cc |= node.Value.Value;
                        if (cc) break;
                        continue;
                    case Modes.AND:
                        cc &= node.Value.Value;
                        if (!cc) break;
                        continue;
                    default:
                        continue;
                }
                break;
            }

            cachedValue = cc;

            // Handlers see only real flips of the result.
            if (lastCached != cachedValue) if (OnChanged != null) OnChanged(this);
        }
    }
}
