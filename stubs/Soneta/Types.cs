// Stand-in of the ERP (see the README): the value types of Soneta.Types that ZenneTix uses.
using System;

namespace Soneta.Types {

	/// <summary>Data bez czasu; Empty to data nieustawiona.</summary>
	public readonly struct Date : IEquatable<Date> {
		private readonly DateTime value;
		public Date(DateTime value) { this.value = value.Date; }
		public static readonly Date Empty = default;
		public static implicit operator Date(DateTime value) => new Date(value);
		public static implicit operator DateTime(Date value) => value.value;
		public static Date operator +(Date date, int days) => new Date(date.value.AddDays(days));
		public static int operator -(Date a, Date b) => (a.value - b.value).Days;
		public static bool operator ==(Date a, Date b) => a.value == b.value;
		public static bool operator !=(Date a, Date b) => a.value != b.value;
		public bool Equals(Date other) => value == other.value;
		public override bool Equals(object obj) => obj is Date other && Equals(other);
		public override int GetHashCode() => value.GetHashCode();
		public override string ToString() => value.ToString("yyyy-MM-dd");
	}

	/// <summary>Kwota w walucie.</summary>
	public readonly struct Currency {
		public Currency(decimal value) { Value = value; }
		public Currency(double value) : this((decimal)value) { }
		public decimal Value { get; }
		public override string ToString() => Value.ToString("0.00");
	}

	/// <summary>Procent przechowywany jako ułamek: 15% to 0.15.</summary>
	public readonly struct Percent {
		private readonly decimal value;
		public Percent(decimal value) { this.value = value; }
		public static explicit operator decimal(Percent percent) => percent.value;
		public static explicit operator double(Percent percent) => (double)percent.value;
		public override string ToString() => (value * 100).ToString("0.##") + "%";
	}

	/// <summary>Ilość w jednostce.</summary>
	public readonly struct Quantity {
		public Quantity(double value, string symbol) { Value = value; Symbol = symbol; }
		public double Value { get; }
		public string Symbol { get; }
	}

	/// <summary>Cena.</summary>
	public readonly struct DoubleCy {
		public DoubleCy(double value) { Value = value; }
		public double Value { get; }
	}
}
