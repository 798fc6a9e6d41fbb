/*
 * Bookshelf page whose only binding sends a tap on the search button back to the previous page.
 */
using FairyGUI;
using UnityEngine;

public class PageBookShelfScript : FairyGUIPage {
    protected override void Start() {
        base.Start();
        GComponent inputView = _mainView.GetChild("inputView").asCom;
        inputView.GetChild("startSeach").onClick.Set(e => {
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });
    }
}
