using System;

namespace Evnonex {
	/// <summary>
	/// Value 를 업데이트 시 내부의 객체를 release 로 할지 destroy 할지 close 할 지 자동으로 판단한다
	/// 사용법은 간단한데,  { var sr = SafeReplacer<T>() .. sr.Value = 객체} 로 단순히 대입만 하면 된다.
	/// </summary>
	public struct SafeReplacer<T> where T : class, IClosable {
		public T _value;

		// 안전한 저장소
		public T Value {
			get { return _value; }
			// 값이 업데이트 될 때 이전값은 제거처리
			// Tip: value는 변수. 이 property 구현부에서는 변수의 이름으로 사용한다
			set {
				// Assigning the same instance does nothing. Otherwise the old value is released
				// before the new one is stored, and assigning null releases it too.
				if(_value == null ? value == null : _value.Equals(value))
					return;

				(_value as IClosable)?.ReleaseOrDestroyOrClose();
				_value = value;
			}
		}

		public bool IsNull {
			get { return _value == null; }
		}

		public void Null()
		{
			Value = null;
		}

		/// <summary>
		/// Returns the value without giving up ownership; a later assignment still releases it.
		/// </summary>
		public static implicit operator T(SafeReplacer<T> r)
		{
			return r._value;
		}
	}
}
