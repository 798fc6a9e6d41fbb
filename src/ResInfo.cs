/*
 * Serializable data holders. ResInfo identifies a downloadable book resource and its URL, and
 * ResVersion keeps version strings per kind, each defaulting to "none".
 */
using System;
using UnityEngine;

[Serializable]
public class ResInfo
{
    public string bookID;
    public string bookName;
    public string resID;
    public string version;
    public string name;
    public string urlPath;

    public ResInfo() { }
}

[Serializable]
public class ResVersion
{
    public string imageVersion = "none";
    public string targetVersion = "none";
    public string audioVersion = "none";
    public string contentVersion = "none";

    public ResVersion(){}
}
