#!/usr/bin/env python3
"""Stand-in for the serial card reader (a device): a plain stand-in, not a model of one.

It makes a pseudo-terminal and links it at $TALVEREL_RUN/reader (default /tmp/talverel/reader),
the port that Define_Global.g_READER_PORT names. Each request frame (STX, 4-digit length,
command and data, ETX, XOR check byte of length..ETX) is answered in the same frame with the
card that the customer "inserts" for the transaction: the first line of $TALVEREL_RUN/card,
read at each request, with the card number of a row of cards.txt:
  chip NUMBER       the chip is read (style I)
  swipe NUMBER      the card is swiped (style M): a stripe card, or a chip card swiped
  fallback NUMBER   a chip read answers K004, the stripe read (mode 4) then succeeds
  fallback cancel   a chip read answers K004, the customer cancels the stripe read: "0051"
  cash NUMBER       a cash IC card (K140, its type from cards.txt)
  cancel            the customer cancels at the reader: "0051"
  error CODE        the reader answers with CODE (e.g. K001) as its result
  none              no answer (also when the file is missing)
Commands: K120 card read (mode 1 chip, 4 stripe; the amount), K140 cash IC read (the host's
01005B reply), K100 init, K130 eject, K160 status (a plain acknowledgement). A frame that fails
its check, or an unknown command, gets "YYYY".
Card read reply: code FS result FS style FS masked number FS expiry FS card data FS issuer FS
service code FS, card data being "number=YYMM" + service code + the amount of the request (only
the amount when no card is read).
Cash read reply: "K140" FS result type FS masked number FS amount FS mode FS.
"""
import os
import pty
import sys
import tty

FS, STX, ETX = '\x1c', '\x02', '\x03'
HERE = os.path.dirname(os.path.abspath(__file__))
RUN = os.environ.get('TALVEREL_RUN', '/tmp/talverel')
cards = {}
for line in open(os.path.join(HERE, 'cards.txt')):
    w = line.split()
    if w and w[0] in ('credit', 'cash'):
        cards[w[1]] = w


def check(data):
    lrc = 0
    for c in data:
        lrc ^= ord(c)
    return chr(lrc)


def frame(body):
    data = '%04d' % len(body) + body + ETX
    return STX + data + check(data)


def answer(request):
    """The reply body to one request, or None for no answer."""
    code = request[:4]
    if code in ('K100', 'K130', 'K160'):
        return code + FS + '0000' + FS
    try:
        how, number = (open(os.path.join(RUN, 'card')).read().split() + ['', ''])[:2]
    except OSError:
        how, number = 'none', ''
    if how == 'none':
        return None
    if how == 'cancel':
        return '0051'
    mode, data = request[4:5], request[5:].split(FS)[1]
    if (how, number, mode) == ('fallback', 'cancel', '4'):
        return '0051'
    card = cards.get(number)
    if code == 'K140':
        if how != 'cash' or not card or card[0] != 'cash':
            return 'K140' + FS + 'K002' + FS
        return 'K140' + FS + '0000' + card[2] + FS + number[:6] + '******' + number[-4:] + FS + data[140:152] + FS + mode + FS
    if code != 'K120':
        return 'YYYY'
    if how == 'error':
        result = number
    elif how == 'fallback' and mode == '1':
        result = 'K004'
    else:
        result = '0000'
    if result != '0000' or not card or card[0] != 'credit':
        return FS.join(['K120', result if result != '0000' else 'K002', '', '', '', data, '', '', ''])
    _, _, expiry, service, _, _, _, issuer = card
    style = 'I' if how == 'chip' else 'M'
    return FS.join(['K120', '0000', style, number[:6] + '******' + number[-4:], expiry,
                    number + '=' + expiry + service + data, issuer, service, ''])


def serve():
    os.makedirs(RUN, exist_ok=True)
    master, slave = pty.openpty()
    tty.setraw(slave)
    link = os.path.join(RUN, 'reader')
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print('reader stand-in at', link, flush=True)
    buffer = ''
    while True:
        buffer += os.read(master, 4096).decode('latin-1')
        start = buffer.find(STX)
        if start < 0:
            buffer = ''
            continue
        buffer = buffer[start:]
        if len(buffer) < 5:
            continue
        length = int(buffer[1:5]) if buffer[1:5].isdigit() else 0
        if len(buffer) < 5 + length + 2:
            continue
        data, lrc, buffer = buffer[1:6 + length], buffer[6 + length], buffer[7 + length:]
        request = data[4:-1]
        body = answer(request) if data.endswith(ETX) and check(data) == lrc else 'YYYY'
        print(request[:5], '->', 'no answer' if body is None else body[:14].replace(FS, '|'), flush=True)
        if body is not None:
            os.write(master, frame(body).encode('latin-1'))


if __name__ == '__main__':
    sys.exit(serve())
