/*
 * Checks Client identity, completeness, age and gender text. Two clients count as the same person
 * when first name, last name and birthday match, whatever their gender or city. IsEmpty and
 * IsValid follow the fields as they are set, and IsValid raises its own change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;
using ZentralAudiometer.Core;
using ZentralAudiometer.Properties;

namespace ZentralAudiometer.Tests
{
    public class ClientTests
    {
        private static Client NewClient(string firstname, string lastname, DateTime birthday, Client.GenderType gender = Client.GenderType.Unknown)
        {
            return new Client { Firstname = firstname, Lastname = lastname, Birthday = birthday, Gender = gender };
        }

        [Fact]
        public void SamePerson_IsDecidedByFirstnameLastnameAndBirthday()
        {
            var anna = NewClient("Anna", "Berg", new DateTime(1980, 5, 17), Client.GenderType.Female);
            // This second client differs in gender and city, yet must equal the first and share
            // its hash code.
            var annaAgain = NewClient("Anna", "Berg", new DateTime(1980, 5, 17));
            annaAgain.City = "Köln";

            Assert.True(anna == annaAgain);
            Assert.True(anna.Equals(annaAgain));
            Assert.Equal(anna.GetHashCode(), annaAgain.GetHashCode());

            Assert.True(anna != NewClient("Anna", "Berg", new DateTime(1980, 5, 18)));
            Assert.True(anna != NewClient("Anne", "Berg", new DateTime(1980, 5, 17)));
            Assert.False(anna.Equals(NewClient("Anna", "Burg", new DateTime(1980, 5, 17))));
            // A Client with no fields set compares equal to null under ==.
            Assert.True(new Client() == null);
        }

        [Fact]
        public void EmptyAndValid_NeedNameGenderAndBirthday()
        {
            var client = new Client();
            var changed = new List<string>();
            ((INotifyPropertyChanged)client).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            Assert.True(client.IsEmpty);
            Assert.False(client.IsValid);

            client.Lastname = "Berg";
            // One name field is enough to make the client non-empty, but not valid.
            Assert.False(client.IsEmpty);
            Assert.False(client.IsValid);

            client.Gender = Client.GenderType.Male;
            Assert.False(client.IsValid);

            client.Birthday = new DateTime(1980, 5, 17);
            // Only with last name, gender and birthday all set does IsValid become true, and a
            // notification for "IsValid" is raised along the way.
            Assert.True(client.IsValid);
            Assert.Contains("IsValid", changed);

            // A birthday of 1 January 1900 makes the client invalid again.
            client.Birthday = new DateTime(1900, 1, 1);
            Assert.False(client.IsValid);
        }

        [Fact]
        public void Age_CountsOnlyCompletedYears()
        {
            DateTime today = DateTime.Today;
            Assert.Equal(30, NewClient("A", "B", today.AddYears(-30)).Age);
            // A birthday one day short of 30 years ago gives 29, so only completed birthdays
            // count.
            Assert.Equal(29, NewClient("A", "B", today.AddYears(-30).AddDays(1)).Age);
        }

        [Fact]
        public void GenderText_TurnsBackIntoGender()
        {
            // Every gender value must survive the trip to text and back.
            foreach (Client.GenderType gender in Enum.GetValues(typeof(Client.GenderType)))
            {
                Assert.Equal(gender, Client.stringToGenderType(Client.genderTypeToString(gender)));
            }
            // Text that matches no gender gives Unknown.
            Assert.Equal(Client.GenderType.Unknown, Client.stringToGenderType("?"));
            Assert.Equal(Resources.S00107, NewClient("A", "B", DateTime.Today, Client.GenderType.Female).GenderString);
        }
    }
}
