/*
 * Holds two mutable values; pairs are equal when First and Second match by Object.Equals and both
 * pairs have the same runtime type.
 */
using System;

namespace Brimeto.GalneNix.Core
{
    public class Pair<T, U> : IEquatable<Pair<T, U>> {
        public Pair() {
        }

        public Pair(T first, U second) {
            First = first;
            Second = second;
        }

        public T First { get; set; }
        public U Second { get; set; }

        public static bool operator ==(Pair<T,U> lhs, Pair<T,U> rhs) {
            // Object.Equals makes two nulls equal and one null unequal before calling the virtual
            // Equals, so neither operator throws on null.
            return Object.Equals(lhs, rhs);
        }

        public static bool operator !=(Pair<T, U> lhs, Pair<T, U> rhs) {
            return (lhs == rhs) == false;
        }

        public override bool Equals(Object other) {
            return this.Equals(other as Pair<T, U>);
        }

        public bool Equals(Pair<T, U> other) {
            
            if( object.ReferenceEquals(other, null) ) {
                return false;
            }
            if( object.ReferenceEquals(this, other) ) {
                return true;
            }
            if( GetType() != other.GetType()) {
                return false;
            }
            if(object.Equals(First, other.First) == false) {
                return false;
            }
            return object.Equals(Second, other.Second);
        }

        public override int GetHashCode() {
            // A constant hash agrees with Equals even after First or Second change.
            return 0;
        }
    }
}
