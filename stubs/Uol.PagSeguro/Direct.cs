// Stand-in for the PagSeguro .NET library (Uol.PagSeguro.Domain.Direct): checkout request data, no network.
using System.Collections.Generic;

namespace Uol.PagSeguro.Domain.Direct
{
    public abstract class Checkout
    {
        protected Checkout()
        {
            Items = new List<Item>();
        }

        public string PaymentMode { get; set; }
        public string ReceiverEmail { get; set; }
        public string Currency { get; set; }
        public string Reference { get; set; }
        public IList<Item> Items { get; set; }
        public Shipping Shipping { get; set; }
        public Sender Sender { get; set; }
    }

    public class BoletoCheckout : Checkout
    {
    }

    public class CreditCardCheckout : Checkout
    {
        public string Token { get; set; }
        public Installment Installment { get; set; }
        public Holder Holder { get; set; }
        public Billing Billing { get; set; }
    }

    public class Item
    {
        public Item(string id, string description, int quantity, decimal amount)
        {
            Id = id;
            Description = description;
            Quantity = quantity;
            Amount = amount;
        }

        public string Id { get; set; }
        public string Description { get; set; }
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
    }

    public class Address
    {
        public Address(string country, string state, string city, string district, string postalCode, string street, string number, string complement)
        {
            Country = country;
            State = state;
            City = city;
            District = district;
            PostalCode = postalCode;
            Street = street;
            Number = number;
            Complement = complement;
        }

        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string PostalCode { get; set; }
        public string Street { get; set; }
        public string Number { get; set; }
        public string Complement { get; set; }
    }

    public class Shipping
    {
        public int ShippingType { get; set; }
        public decimal Cost { get; set; }
        public Address Address { get; set; }
    }

    public class Billing
    {
        public Address Address { get; set; }
    }

    public class Phone
    {
        public Phone(string areaCode, string number)
        {
            AreaCode = areaCode;
            Number = number;
        }

        public string AreaCode { get; set; }
        public string Number { get; set; }
    }

    public class SenderDocument
    {
        public SenderDocument(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class HolderDocument
    {
        public HolderDocument(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class Sender
    {
        public Sender(string name, string email, Phone phone)
        {
            Name = name;
            Email = email;
            Phone = phone;
            Documents = new List<SenderDocument>();
        }

        public string Name { get; set; }
        public string Email { get; set; }
        public Phone Phone { get; set; }
        public string Hash { get; set; }
        public IList<SenderDocument> Documents { get; set; }
    }

    public class Holder
    {
        public Holder(string name, Phone phone, HolderDocument document, string birthDate)
        {
            Name = name;
            Phone = phone;
            Document = document;
            BirthDate = birthDate;
        }

        public string Name { get; set; }
        public Phone Phone { get; set; }
        public HolderDocument Document { get; set; }
        public string BirthDate { get; set; }
    }

    public class Installment
    {
        public Installment(int quantity, decimal value, int noInterestInstallmentQuantity)
        {
            Quantity = quantity;
            Value = value;
            NoInterestInstallmentQuantity = noInterestInstallmentQuantity;
        }

        public int Quantity { get; set; }
        public decimal Value { get; set; }
        public int NoInterestInstallmentQuantity { get; set; }
    }
}
