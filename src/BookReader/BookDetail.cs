/*
 * Declares the BookType enum and the BookDetail panel, which fills a FairyGUI detail view with a
 * book's cover and title and wires its back, buy, share and read buttons.
 */
using BookReader;
using BookReader.POJO;
using UnityEngine;
using FairyGUI;

namespace BookReader
{
    public enum BookType {
        // 未指定
        Unset = 0,
        // 绘本
        PictureBook = 1
    }
}

public class BookDetail : MonoBehaviour
{
    private GComponent _main;

    /// <summary>
    /// 根据书籍来填写详情
    /// </summary>
    public void SetupWitBook(Book book)
    {

        // 图片，标题
        if(_main == null){
            // The UI is looked up on the first call and cached for later calls.
            _main = GetComponent<UIPanel>().ui;
        }
        // Setting null first makes the next assignment differ from the stored URL, so the loader
        // loads the new cover again.
        _main.GetChild("image").asLoader.url = null;
        _main.GetChild("image").asLoader.url = book.CoverURL;
        _main.GetChild("title").asTextField.text = book.Name;

        // 后退按钮
        _main.GetChild("back").asButton.onClick.Add((context) => {
            // Back only hides this object; BookList shows it again when an item is clicked.
            gameObject.SetActive(false);
        }); 

        _main.GetChild("buy").asButton.onClick.Add((context) => {
            // Buy, share and read only write a label into the state text field.
            _main.GetChild("state").asTextField.text = "购买";
        });

        _main.GetChild("share").asButton.onClick.Add((context) => {
            _main.GetChild("state").asTextField.text = "分享";
        });

        _main.GetChild("read").asButton.onClick.Add((context) => {
            _main.GetChild("state").asTextField.text = "伴读";
        });
    }
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
