/*
 * Turns a deserialized BookItem into the app's book record. Text fields are copied one to one, and
 * the numeric book_type becomes a BookType value.
 */
using System;
using BookReader.POJO;

namespace BookReader
{
    public class Book
    {
        public string Name{ get; set; }

        public string Author { get; set; }

        public string Description { get; set; }

        public string Publisher { get; set; }

        public string CoverURL { get; set; }

        public BookType Type { get; set; }

        public string PurchaseLink {get; set;}

        /// <summary>
        /// bookItem's fields are read directly, so it must not be null.
        /// </summary>
        public Book (BookPOJO.BookItem bookItem)
        {
            Name = bookItem.name;
            Author = bookItem.author;
            Description = bookItem.description;
            Publisher = bookItem.publisher;
            CoverURL = bookItem.cover_url;
            PurchaseLink = bookItem.purchase_link;
           

            // Only code 1 maps to PictureBook. Any other value, such as 0 or 2, leaves the book
            // Unset.
            switch (bookItem.book_type) {
                case 1:
                    Type = BookType.PictureBook;
                    break;
                default:
                    Type = BookType.Unset;
                    break;
            }

        }

    }
}
