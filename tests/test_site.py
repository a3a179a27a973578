import html, mailbox, os, re, signal, sqlite3, subprocess, time

import pytest
import requests

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
DB = os.path.join(ROOT, "src", "App_Data", "Accomodation.db")
URL = "http://127.0.0.1:8080/"


@pytest.fixture(scope="module", autouse=True)
def site():
    if os.path.exists(DB):
        os.remove(DB)
    server = subprocess.Popen([os.path.join(ROOT, "start")], start_new_session=True)
    for _ in range(120):
        try:
            requests.get(URL + "Visitor/Home.aspx", timeout=60)
            break
        except requests.ConnectionError:
            time.sleep(0.5)
    yield
    os.killpg(server.pid, signal.SIGTERM)
    server.wait()


def add_user(name, role, status="active"):
    with sqlite3.connect(DB) as db:
        return db.execute("INSERT INTO users (username, password, email_id, user_role, status, seq_que, seq_ans)"
                          " VALUES (?, ?, ?, ?, ?, 'Pet?', 'cat')",
                          (name, "pw-" + name, name + "@example.test", role, status)).lastrowid


def post(browser, page, response, button, **fields):
    """Posts the form as a browser does: its hidden fields, the given inputs and the clicked button."""
    form = dict(re.findall(r'<input type="hidden" name="(\w+)" id="\w+" value="([^"]*)"', response.text))
    form = {name: html.unescape(value) for name, value in form.items()}
    for name in list(fields) + [button]:
        assert f'name="ctl00${name}"' in response.text
        form["ctl00$" + name] = fields.get(name, "")
    return browser.post(URL + page, data=form, allow_redirects=False)


def test_visitor_home_lists_top_agents_and_properties():
    one, two = add_user("agent1", "seller"), add_user("agent2", "seller")
    with sqlite3.connect(DB) as db:
        db.executemany("INSERT INTO property (userid, title, city, price) VALUES (?, ?, 'Pune', 100)",
                       [(two, "Old flat"), (one, "Villa"), (two, "New house")])
    text = requests.get(URL + "Visitor/Home.aspx").text
    assert text.index("agent2 (2)") < text.index("agent1 (1)")
    assert text.index("New house") < text.index("Villa") < text.index("Old flat")


@pytest.mark.parametrize("page, seller_page, buyer_page", [
    ("Visitor/Home.aspx", "/Seller/AddProperty.aspx", "/Buyer/searchproperty.aspx"),
    ("Buyer/Home.aspx", "/Seller/Home.aspx", "/Buyer/Home.aspx"),
])
def test_log_in(page, seller_page, buyer_page):
    prefix = page[0]
    for name, role, status in [("seller", "seller", "active"), ("buyer", "buyer", "active"), ("blocked", "buyer", "blocked")]:
        add_user(prefix + name, role, status)
    for name, password, expected in [("seller", "pw-", seller_page), ("buyer", "pw-", buyer_page),
                                     ("blocked", "pw-", "Your Account is Blocked...."),
                                     ("buyer", "wrong-", "Please Enter Correct Username And Password....")]:
        browser = requests.Session()
        response = post(browser, page, browser.get(URL + page), "Button1",
                        TextBox1=prefix + name, TextBox2=password + prefix + name)
        assert expected in (response.headers.get("Location", "") if expected[0] == "/" else response.text)


@pytest.mark.parametrize("page", ["Visitor/Home.aspx", "Buyer/Home.aspx"])
def test_password_recovery(page):
    name = "recover" + page[0]
    add_user(name, "buyer")
    browser = requests.Session()
    unknown = post(browser, page, browser.get(URL + page), "Button3", TextBox3="nobody@example.test")
    assert "Please Enter Your Correct Email address" in unknown.text
    question = post(browser, page, unknown, "Button3", TextBox3=name + "@example.test")
    assert 'value="Pet?"' in question.text
    mails = mailbox.Maildir(os.path.join(ROOT, "mail"), create=False)
    before = set(mails.keys())
    wrong = post(browser, page, question, "Button2", TextBox5="dog")
    assert set(mails.keys()) == before
    done = post(browser, page, wrong, "Button2", TextBox5="cat")
    assert "Username & Password Send to your EmailId" in done.text
    [key] = set(mails.keys()) - before
    assert mails[key]["To"] == name + "@example.test"
    body = mails[key].get_payload(decode=True).decode()
    assert f"User name: {name}" in body and f"Password: pw-{name}" in body
