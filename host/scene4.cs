// Scene 4: planning, the month calendar with the selected day's shows and the add-show panel.
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class scenes
{
    static void planning()
    {
        // The calendar and the selected day sit side by side in arrange's HorizontalLayoutGroup.
        // The row, day and message models and the add-show panel hang directly under theplaning's
        // object, outside arrange.
        Canvas canvas = ui.canvas("Canvas");
        GameObject c = canvas.gameObject;
        var m = c.AddComponent<mainplanning>();
        m.cs = c.GetComponent<CanvasScaler>();
        m.cloud = ui.add<pcloud>("pcloud", c);
        GameObject wait = waitpanel(c, "waitpanel");
        // The waiting panel is handed to the cloud object, not to mainplanning.
        m.cloud.waitpanel = wait;
        ui.button(c, "backbutton", "Retour", m.onback);

        var p = ui.add<theplaning>("theplaning", c);
        m.plan = p;
        p.cloud = m.cloud;
        GameObject g = p.gameObject;
        p.arrange = ui.obj("arrange", g);
        p.arrange.AddComponent<HorizontalLayoutGroup>();
        GameObject calendar = ui.obj("calendar", p.arrange);
        GameObject nav = ui.obj("navigation", calendar);
        // On screen the navigation reads << < month year > >>, and each arrow calls its own
        // theplaning handler.
        ui.button(nav, "prevyear", "<<", p.onprevty);
        ui.button(nav, "prevmonth", "<", p.onprevtm);
        p.monthtxt = ui.text(nav, "monthtxt");
        p.yeartxt = ui.text(nav, "yeartxt");
        ui.button(nav, "nextmonth", ">", p.onnextm);
        ui.button(nav, "nextyear", ">>", p.onnexty);
        GameObject header = ui.obj("weekdays", calendar);
        // The header runs from Monday to Sunday, and all seven labels share the object name
        // "weekday".
        foreach (string d in new[] { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" })
        {
            ui.text(header, "weekday", d);
        }
        p.parent = ui.obj("weeks", calendar);
        GameObject day = ui.obj("day", p.arrange);
        p.curdaytxt = ui.text(day, "curdaytxt");
        p.messparent = ui.obj("messages", day);

        // rowmodel gets its own HorizontalLayoutGroup, so children placed in it are laid out in a
        // horizontal line.
        p.rowmodel = ui.obj("rowmodel", g, false);
        p.rowmodel.AddComponent<HorizontalLayoutGroup>();
        p.daymodel = daymodel(g, p);
        p.messmodel = messmodel(g, p);

        p.addshow = ui.obj("addshow", g, false);
        ui.text(p.addshow, "addshowtitle", "Ajouter un spectacle ce jour");
        // Editing the name filter calls refreshshowlist. The show dropdown gets a null callback,
        // so picking a show only changes its value until OK calls onaddshowbutton.
        p.shownamefilter = ui.tmpinput(p.addshow, "shownamefilter", p.refreshshowlist);
        p.showlist = ui.tmpdropdown(p.addshow, "showlist", null);
        ui.button(p.addshow, "addshowok", "OK", p.onaddshowbutton);
        ui.button(p.addshow, "addshowcancel", "Annuler", p.onaddshowcancel);

        m.tz = zoom(c, canvas);
    }

    // A day cell: the cell itself is the button that selects the day; its add button starts inactive.
    static GameObject daymodel(GameObject parent, theplaning p)
    {
        var r = ui.add<refday>("daymodel", parent, false);
        GameObject cell = r.gameObject;
        cell.AddComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f);
        // The listener is added with UnityEditor.Events, so this builder needs the editor
        // assembly. The whole cell is the button, which gets no text label.
        UnityEventTools.AddPersistentListener(cell.AddComponent<Button>().onClick, r.onclick);
        r.plan = p;
        r.daynum = ui.tmptext(cell, "daynum");
        r.infos = ui.tmptext(cell, "infos");
        r.flag1 = ui.image(cell, "flag1").gameObject;
        // The two flags differ only by their fixed RGBA bytes; both are fully opaque.
        r.flag1.GetComponent<Image>().color = new Color32(0x7C, 0x00, 0xFA, 0xFF);
        r.flag2 = ui.image(cell, "flag2").gameObject;
        r.flag2.GetComponent<Image>().color = new Color32(0xFF, 0x00, 0xB4, 0xFF);
        // The handler name obnadd is used as the component declares it.
        r.addbutton = ui.button(cell, "addbutton", "+", r.obnadd, false).gameObject;
        return cell;
    }

    // A show of the selected day, with its edit button.
    static GameObject messmodel(GameObject parent, theplaning p)
    {
        // plan gives the message's edit button a path back to theplaning.
        var r = ui.add<messref>("messmodel", parent, false);
        r.plan = p;
        r.messtxt = ui.tmptext(r.gameObject, "messtxt");
        ui.button(r.gameObject, "editbutton", "Modifier", r.edit);
        return r.gameObject;
    }
}
