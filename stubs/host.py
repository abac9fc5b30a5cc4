#!/usr/bin/env python3
"""Stand-in for the payment host (a server that can't be had here): a small working replacement.

It listens on 127.0.0.1, port $TALVEREL_HOST_PORT (default 9100), and does the host's work from
each message with the cards, PINs, accounts, limits and rates of cards.txt beside it; approvals,
used limits, balances and cash IC sessions live in memory while it runs.

Frames: a request is a 4-digit length and the message; the answer is a 4-digit length, the
4-character response code ("0000" approved) and the reply.
Messages (FS = 0x1C separates fields):
  K920 terminal(8) FS n                    -> "K920" key(16), derived from the terminal number
  K150 terminal(8) FS 01005B-reply FS pin   -> "K150" NN accounts(16 each); refused: "K15000" code
  K170 terminal(8) FS index                 -> "K170" account(16); refused: "K17000" code
  type(4) code(6) terminal(8) request FS fields...   an approval message:
    01005B  fields: key                     -> cash IC session opened: session(12) challenge(32),
                                               spaces up to 140, the amount(12) at 140
    010010/040010   fields: card read (the reader's reply)
    010017/040017   fields: card read, PIN block
    01001C/01001D, 020040/042040 (DCC)  fields: card read
    010050/040050 (cash IC)  fields: K150 reply, key
    042099  the rest is the approval reply to reverse
  Approval reply: type+10 code terminal response-code(4) approval-number(8) yyyyMMddHHmmss
  amount(12), DCC: currency(3) foreign-amount(12, cents) rate(12), cash IC: account(16), then
  a space and the text.
Request message (102 characters, DCC 144): [0..3] "0100" approval or "0400" cancellation,
[4..11] original approval number of a cancellation, [32..33] months, [34..45] amount.
Card read fields: ..., read style, masked number, expiry, card data "number=YYMM service...".
Response codes: 1001 unknown card, 1002 expired, 1003 over the limit or balance, 1004 wrong PIN,
1005 unknown or spent original approval, 1006 no DCC for the card, 1007 key or session error.
"""
import hashlib
import os
import socketserver
import threading
import time

FS = '\x1c'
HERE = os.path.dirname(os.path.abspath(__file__))
credit, cash, rates = {}, {}, {}
for line in open(os.path.join(HERE, 'cards.txt')):
    w = line.split()
    if not w or w[0].startswith('#'):
        continue
    if w[0] == 'credit':
        credit[w[1]] = dict(expiry=w[2], pin=w[4], limit=int(w[5]), currency=w[6], used=0)
    elif w[0] == 'cash':
        cash[w[1]] = dict(pin=w[3], accounts={a.split(':')[0]: int(a.split(':')[1]) for a in w[4:]})
    elif w[0] == 'rate':
        rates[w[1]] = float(w[2])

approvals = {}   # approval number -> dict(card, amount, account, status)
sessions = {}    # terminal -> cash IC session
lock = threading.Lock()


class Refused(Exception):
    pass


def terminal_key(terminal):
    return hashlib.sha256(('key' + terminal).encode()).hexdigest()[:16].upper()


def pin_block(pin, card):
    """ISO 9564 format 0, as the PIN pad stand-in makes it."""
    pin_field = ('0%X' % len(pin) + pin).ljust(16, 'F')
    pan_field = '0000' + card[-13:-1]
    return ''.join('%X' % (int(a, 16) ^ int(b, 16)) for a, b in zip(pin_field, pan_field))


def card_read(fields):
    """The card number and expiry from the reader's card read fields."""
    data = fields[5] if len(fields) > 5 else ''
    number, _, rest = data.partition('=')
    if number not in credit:
        raise Refused('1001 UNKNOWN CARD')
    if rest[:4] < time.strftime('%y%m'):
        raise Refused('1002 EXPIRED CARD')
    return number


def new_number(card, amount, account=''):
    number = '%08d' % (len(approvals) + 1)
    approvals[number] = dict(card=card, amount=amount, account=account, status='approved')
    return number


def cancel(request, card):
    original = approvals.get(request[4:12])
    if not original or original['status'] != 'approved' or original['card'] != card \
            or original['amount'] != int(request[34:46]):
        raise Refused('1005 NO SUCH APPROVAL')
    original['status'] = 'cancelled'
    return original


def approve(code, terminal, request, fields):
    amount = int(request[34:46])
    extra = ''
    if code == '01005B':
        if fields[0] != terminal_key(terminal):
            raise Refused('1007 KEY ERROR')
        session = dict(number='%012d' % (len(sessions) + 1), amount=amount, card=None, verified=False)
        sessions[terminal] = session
        return '', (session['number'] + os.urandom(16).hex().upper()).ljust(140 - 22) + '%012d' % amount
    if code in ('010050', '040050'):
        session = sessions.get(terminal)
        if fields[1] != terminal_key(terminal) or not session or not session['verified']:
            raise Refused('1007 SESSION ERROR')
        account = fields[0][6:22]
        balances = cash[session['card']]['accounts']
        if account not in balances:
            raise Refused('1007 SESSION ERROR')
        del sessions[terminal]
        if code == '040050':
            original = cancel(request, session['card'])
            balances[original['account']] += amount
        elif balances[account] < amount:
            raise Refused('1003 INSUFFICIENT BALANCE')
        else:
            balances[account] -= amount
        return new_number(session['card'], amount, account), account
    card = card_read(fields)
    if code in ('010017', '040017') and (len(fields) < 10 or fields[9] != pin_block(credit[card]['pin'], card)):
        raise Refused('1004 WRONG PIN')
    if code in ('01001C', '01001D', '020040', '042040'):
        currency = credit[card]['currency']
        if currency not in rates:
            raise Refused('1006 NO DCC FOR THIS CARD')
        extra = '%s%012d%012.2f' % (currency, round(amount * 100 / rates[currency]), rates[currency])
    if code in ('040010', '040017', '01001D', '042040'):
        credit[card]['used'] -= cancel(request, card)['amount']
    elif credit[card]['used'] + amount > credit[card]['limit']:
        raise Refused('1003 OVER THE LIMIT')
    else:
        credit[card]['used'] += amount
    return new_number(card, amount), extra


def reverse(record):
    original = approvals.get(record[22:30])
    if not original or original['status'] != 'approved':
        raise Refused('1005 NO SUCH APPROVAL')
    original['status'] = 'reversed'
    if original['account']:
        cash[original['card']]['accounts'][original['account']] += original['amount']
    else:
        credit[original['card']]['used'] -= original['amount']


def cash_session(code, terminal, fields):
    session = sessions.get(terminal)
    if not session:
        raise Refused('1007 SESSION ERROR')
    if code == 'K170':
        accounts = list(cash[session['card']]['accounts']) if session['verified'] else []
        if not fields[0].isdigit() or not 1 <= int(fields[0]) <= len(accounts):
            raise Refused('1007 NO SUCH ACCOUNT')
        session['account'] = accounts[int(fields[0]) - 1]
        session['verified'] = False
        return 'K170' + session['account']
    block = fields[1]
    card = block[:16]
    if fields[0][22:34] != session['number'] or card not in cash \
            or block[16:] != pin_block(cash[card]['pin'], card):
        session['verified'] = False
        raise Refused('1004 WRONG PIN')
    session.update(card=card, verified=True)
    accounts = [session['account']] if session.get('account') else list(cash[card]['accounts'])
    return 'K150%02d' % len(accounts) + ''.join(accounts)


def answer(message):
    """The response code and the reply to one message."""
    if message[0] == 'K':
        code, terminal, fields = message[:4], message[4:12], message[12:].split(FS)[1:]
        try:
            if code == 'K920':
                return '0000', 'K920' + terminal_key(terminal)
            return '0000', cash_session(code, terminal, fields)
        except Refused as refused:
            return str(refused)[:4], code + '00' + str(refused)
    kind, code, terminal = message[:4], message[4:10], message[10:18]
    request, *fields = message[18:].split(FS)
    head = kind[:2] + str(int(kind[2]) + 1) + kind[3] + code + terminal
    try:
        if code == '042099':
            reverse(message[18:])
            return '0000', head + '0000 REVERSED'
        number, extra = approve(code, terminal, request, fields)
        if code == '01005B':
            return '0000', head + '0000' + extra
        text = 'APPROVED'
    except Refused as refused:
        number, extra, text = '00000000', '', str(refused)
    rc = text[:4] if text != 'APPROVED' else '0000'
    return rc, head + rc + number + time.strftime('%Y%m%d%H%M%S') + request[34:46] + extra + ' ' + text


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        def read(count):
            data = b''
            while len(data) < count:
                chunk = self.request.recv(count - len(data))
                if not chunk:
                    raise ConnectionError
                data += chunk
            return data
        try:
            message = read(int(read(4))).decode('ascii')
        except (ConnectionError, ValueError):
            return
        with lock:
            rc, reply = answer(message)
        print(message[:18].replace(FS, '|'), '->', rc, flush=True)
        body = (rc + reply).encode('ascii')
        self.request.sendall(b'%04d' % len(body) + body)


if __name__ == '__main__':
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    port = int(os.environ.get('TALVEREL_HOST_PORT', '9100'))
    with socketserver.ThreadingTCPServer(('127.0.0.1', port), Handler) as server:
        print('host stand-in on 127.0.0.1:%d' % port, flush=True)
        server.serve_forever()
