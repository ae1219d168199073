using System.Collections.Generic;

namespace TelreVo.Ninja.Game.Shared
{
/// <summary>
/// InboxEntry 에서 사용하는 영어 + 번역 텍스트
/// 우편함에서 목록으로 보여줄 때, 클릭하고 스크롤 할 때 정보를 보내주어야 하는데,
/// 모든 언어로 메일내용을 보내주기 보다는 영어에 해당하는 메일내용을 보내준 후에
/// 번역이 되어있으면 그 다음 (한국어)정보를 요청하는 방식으로 해야 template 개념을 유지할 수 있다.
/// </summary>
public class InboxLangText
{
    public string Lang { get; set; }
    public string Text { get; set; }
}

/// <summary>
/// Holds text per language. The list is created on the first Add, so TextList stays null until
/// then, and a repeated language is appended rather than replaced.
/// </summary>
public class InboxLangTextList
{
    public List<InboxLangText> TextList { get; set; }
    public void Add(string lang, string text)
    {
        if (TextList == null)
        {
            TextList = new List<InboxLangText>();    
        }

        var langText = new InboxLangText
        {
            Lang = lang,
            Text = text,
        };
        TextList.Add(langText);
    }
}

}
