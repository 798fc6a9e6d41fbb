/*
 * Builds the book list at startup. A UniRx chain loads the preset text asset from Resources,
 * parses it as BookPOJO JSON and wraps each data entry in a Book. It then adds one pooled list
 * item per book, showing cover and title. Clicking an item activates the sibling BookDetail and
 * fills it with that book. Any exception in the chain reaches the error handler, which only logs
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BookReader;
using BookReader.POJO;
using FairyGUI;
using UniRx;
using UnityEngine;

public class BookList : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        var _main = GetComponent<UIPanel>().ui;
        var list = _main.GetChild("list").asList;

        Observable
            .Return("preset")
            .Select((text) => {
            // 路径为 Resources 下的 relative path
                Debug.Log(text);
                // The path is relative to a Resources folder and has no extension; a missing asset
                // returns null, so res.text throws and the error handler runs.
                var res = Resources.Load<TextAsset>(text);
                return res.text;

            })
            .Select((json) => {
                Debug.Log(json);
                return JsonUtility.FromJson<BookPOJO>(json);

            })
            .Select((bookPOJO) => 
            {
                List<Book> books = new List<Book>();
                bookPOJO
                .data
                .ForEach((bookitem) => {
                    var book = new Book(bookitem);
                    books.Add(book);
                });

                return books;
            })
            .Subscribe((books) => {
                books.ForEach((book) => {
                    // Items come from the list's pool, one per book, in the order of the JSON
                    // data.
                    var item = list.AddItemFromPool("ui://Test/BookItem").asCom;
                    Debug.Log(book.CoverURL);
                    item.GetChild("image").asLoader.url = null;
                    item.GetChild("image").asLoader.url = book.CoverURL;
                    item.GetChild("title").asTextField.text = book.Name;
                    item.onClick.Add((e) => {
                        // Passing true finds the detail view even while it is inactive, which is
                        // its state after its back button hides it.
                        var detail = this.gameObject.transform.parent.GetComponentInChildren<BookDetail>(true);
                        detail.gameObject.SetActive(true);
                        detail.SetupWitBook(book);
                    });
                });
            }, (e) => { Debug.Log(e); });
    }

    // Update is called once per frame
    void Update()
    {
    }
}
