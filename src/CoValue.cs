/*
 * Derives a final value from a base value and a list of claimed tokens, each adding to or
 * multiplying the result. Subclasses fold the tokens into one sum and one product, let the
 * cooperating handlers adjust both by reference, and return (Base + sum) * product. Setting Base,
 * claiming a token or releasing one recomputes at once and raises Changed and ChangedEx. Changing
 * a token's Value only marks the value dirty, so the next Final read recomputes. Close drops
 * handlers and tokens, and any release after it is ignored.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

namespace Evnonex {
public abstract class CoValue<T> : IClosable, IClearInit
{
	public enum CoModes{
		MULTIPLICATIVE, ADDITIVE
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ModifyAction<T> _cooperateAdditive;
	public event ModifyAction<T> CooperatingAdditive {
		add { _cooperateAdditive += value; }
		remove { _cooperateAdditive -= value; }
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ModifyAction<T> _cooperateMultiplicative;
	public event ModifyAction<T> CooperatingMultiplicative {
		add { _cooperateMultiplicative += value; }
		remove { _cooperateMultiplicative -= value; }
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Action<T> _changed;
	public event Action<T> Changed {
		add { _changed += value; }
		remove { _changed -= value; }
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ChangedAction<CoValue<T>, T> _changedEx;
	public event ChangedAction<CoValue<T>, T> ChangedEx {
		add { _changedEx += value; }
		remove { _changedEx -= value; }
	}

	T _base, final;
	bool dirty;

	public CoValue(T v){
		// Final starts equal to the base with dirty unset, so the first read returns v and raises
		// nothing.
		_base = Final = v;
	}

	public T Base {
		get { return _base; }
		set { _base = value; Update(true); }
	}

	abstract protected T MakeCooperateValue();

	#region dirty
	public void SetDirty(){
		dirty = true;
	}

	/// <summary>
	/// Runs only when dirty or forced, and both events fire on every recompute, even when the new
	/// final equals the old one.
	/// </summary>
	public void Update(bool force=false){
		if(!dirty && ! force) return;
		dirty = false;

		var oldFinal = this.final;
		this.final = this.MakeCooperateValue();

		if(_changed!=null) _changed(this.final);
		if(_changedEx!=null) _changedEx(this, oldFinal, this.final);
	}

	protected void RunCoopAdditive(ref T t){
		if(_cooperateAdditive!=null) _cooperateAdditive(ref t);
	}
	protected void RunCoopMultiplicative(ref T t){
		if(_cooperateMultiplicative!=null) _cooperateMultiplicative(ref t);
	}
	#endregion

	public T Final {
		get {
			this.Update(false);
			return this.final;
		}
		protected set { this.final = value; }
	}

	#region Copinglize
	/// <summary>
	/// Closing the tokens detaches them from this value, so a later Release on them does nothing,
	/// while the token list itself stays usable.
	/// </summary>
	public void Clear(){
		_cooperateAdditive = null;
		_cooperateMultiplicative = null;
		_changed = null;
		_changedEx = null;

		if(tokens!=null){
			tokens.CloseItems();
			tokens.Clear();
		}
	}

	public void Init(){
		// Handlers stay attached, and the next Final read recomputes without tokens and raises the
		// change events.
		dirty = true;

		if(tokens!=null){
			tokens.CloseItems();
			tokens.Clear();
		}
	}

	public void Close(){
		this.Clear();
		tokens = null;
	}
	#endregion

	#region Tokens
	protected LinkedList<Token> tokens = new LinkedList<Token>();

	/// <summary>
	/// Setting Value only marks the owner dirty, so several edits cost one recompute on the next
	/// Final read.
	/// </summary>
	public class Token : IClosable
	{
		CoValue<T> owner;
		public CoModes mode;

		T value;
		public T Value{
			get{ return this.value; }
			set{
				this.value = value;
				owner.SetDirty();
			}
		}

		public Token(CoValue<T> owner){
			this.owner = owner;
		}

		public void Close(){
			owner = null;
		}

		public void Release(){
			// A closed or already released token has no owner, so releasing it twice does nothing.
			if(owner == null) return;
			owner.ReleaseToken(this);
		}
	}

	/// <summary>
	/// Multiplicative by default, so ClaimToken(2f) on a float doubles it. With Base 10, an
	/// additive 5 and a multiplicative 2 give (10 + 5) * 2 = 30.
	/// </summary>
	public Token ClaimToken(T value, CoModes mode = CoModes.MULTIPLICATIVE){
		Token ret;
		tokens.AddLast(ret = new Token(this){
			mode = mode,
			Value = value,
		});
		this.Update(true);
		return ret;
	}

	/// <summary>
	/// Removes and closes the token, so its own Release later does nothing, then forces a recompute
	/// and events even if the token was absent.
	/// </summary>
	public void ReleaseToken(Token t){
		if(t == null || tokens == null) return;
		tokens.Remove(t);
		this.SetDirty();
		t.Close();
		this.Update(true);
	}
	#endregion
}

public class CoValueFloat : CoValue<float>{
	public CoValueFloat(float v):base(v){}
		
	public override string ToString()
	{
		return string.Format("{0}", Final);
	}

	#region implemented abstract members of CoValue
	protected override float MakeCooperateValue(){
		// Zero and one are the identities, so with no tokens and no handlers the result is exactly
		// Base.
		float ad = 0.0f;
		float ml = 1.0f;
		for(var node = this.tokens.First; node!=null; node = node.Next){
			var token = node.Value;
			switch (token.mode) {
				case CoModes.ADDITIVE: ad += token.Value; break;
				case CoModes.MULTIPLICATIVE: ml *= token.Value; break;
			}
		}
		this.RunCoopAdditive(ref ad);
		this.RunCoopMultiplicative(ref ml);
		// Additions apply before the product, so every multiplier also scales the additive bonus.
		return (Base + ad)*ml;
	}

	public static implicit operator float(CoValueFloat f){ return f.Final; }
	#endregion
}

public class CoValueVector2 : CoValue<Vector2>{
	public CoValueVector2(Vector2 v):base(v){}

	#region implemented abstract members of CoValue
	protected override Vector2 MakeCooperateValue(){
		Vector2 ad = Vector2.zero;
		Vector2 ml = Vector2.one;
		for(var node = this.tokens.First; node!=null; node = node.Next){
			var token = node.Value;
			switch (token.mode) {
				case CoModes.ADDITIVE: ad += token.Value; break;
				case CoModes.MULTIPLICATIVE: ml = ml.Multiply(token.Value); break;
			}
		}
		this.RunCoopAdditive(ref ad);
		this.RunCoopMultiplicative(ref ml);
		return (Base + ad).Multiply(ml);
	}

	public static implicit operator Vector2(CoValueVector2 v){ return v.Final; }
	#endregion
}

public class CoValueVector3 : CoValue<Vector3>{
	public CoValueVector3(Vector3 v):base(v){}

	#region implemented abstract members of CoValue
	protected override Vector3 MakeCooperateValue()
	{
		Vector3 ad = Vector3.zero;
		Vector3 ml = Vector3.one;
		for(var node = this.tokens.First; node!=null; node = node.Next){
			var token = node.Value;
			switch (token.mode) {
				case CoModes.ADDITIVE: ad += token.Value; break;
				case CoModes.MULTIPLICATIVE: ml = ml.Multiply(token.Value); break;
			}
		}
		this.RunCoopAdditive(ref ad);
		this.RunCoopMultiplicative(ref ml);
		return (Base + ad).Multiply(ml);
	}

	public static implicit operator Vector3(CoValueVector3 v){ return v.Final; }
	#endregion
}

public class CoValueColor : CoValue<Color>{
	public CoValueColor(Color v):base(v){}

	#region implemented abstract members of CoValue
	protected override Color MakeCooperateValue()
	{
		// Alpha takes part too: the sum starts as transparent black and the product as opaque
		// white, so with no tokens the colour equals Base.
		Color ad = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		Color ml = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		for(var node = this.tokens.First; node!=null; node = node.Next){
			var token = node.Value;
			switch (token.mode) {
				case CoModes.ADDITIVE: ad += token.Value; break;
				case CoModes.MULTIPLICATIVE: ml *= token.Value; break;
			}
		}
		this.RunCoopAdditive(ref ad);
		this.RunCoopMultiplicative(ref ml);
		return (Base + ad)*ml;
	}

	public static implicit operator Color(CoValueColor v){ return v.Final; }
	#endregion
}


public static class CoValueExtension
{
	public static void SafeRelease<T>(this CoValue<T>.Token t){
		if(t!=null) t.Release();
	}
}
}
